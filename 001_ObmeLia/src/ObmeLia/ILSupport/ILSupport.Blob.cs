using System;
using System.IO;
using System.Runtime.CompilerServices;
using Stream = System.IO.Stream;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A byte run inside RvaData, buffered in a growable memory stream.
    /// </summary>
    public sealed class Blob : RvaDataItem, IDisposable
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]

        public Blob() => Stream = new MemoryStream();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ~Blob() => Stream?.Dispose();

        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Stream == null;
        }

        [SkipLocalsInit]
        public void Dispose()
        {
            try { GC.SuppressFinalize(this); }
            finally
            {
                // Stream is readonly, so it is cleared through a ref. This is what makes
                // IsDisposed true afterwards.
                ref var stream = ref System.Runtime.CompilerServices.Unsafe.AsRef(in Stream);
                try { stream?.Dispose(); }
                finally { stream = null; }
            }
        }

        public readonly MemoryStream Stream;
    }
}
