/*
 * Wraps a Win32 find handle so that releasing it calls FindClose; zero and minus one both count as
 * invalid.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace Microsoft.Win32.SafeHandles {
    internal sealed class SafeFindHandle : SafeHandle {
        [DllImport("kernel32.dll", EntryPoint = "FindClose", SetLastError = true)]
        [SuppressUnmanagedCodeSecurity]
        private static extern bool FindClose(IntPtr hFindFile);

        private SafeFindHandle() : base(invalidHandleValue: IntPtr.Zero, ownsHandle: true) { }

        protected override bool ReleaseHandle() => FindClose(handle);

        /// <summary>
        /// Adding one maps -1 to 0 and 0 to 1, so one unsigned compare below 2 rejects both; handle
        /// 5 gives 6 and is valid.
        /// </summary>
        public override bool IsInvalid {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (nuint)((nint)handle + 1) < 2;
        }
    }
}
