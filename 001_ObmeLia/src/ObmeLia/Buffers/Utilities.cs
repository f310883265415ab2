/*
 * Helpers for buffer bucketing and configuration: the processor id and Gen2GcCallback registration
 * pass straight through, two functions map buffer sizes to power-of-two buckets, and an
 * environment variable is read as a boolean.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace ObmeLia.Buffers
{
    internal static partial class Utilities
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Int32 GetCurrentProcessorId() => Thread.GetCurrentProcessorId();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void Register(Func<object, bool> callback, object targetObj)
        {
            Gen2GcCallback.Register(callback, targetObj);
        }

        /// <summary>
        /// Subtracting 1 keeps an exact power of two with the sizes below it (17 through 32 all
        /// give 31 here), and OR-ing 15 makes every size from 1 to 16 give 15, so they share the
        /// first bucket.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Int32 SelectBucketIndex(Int32 bufferSize) => (Int32)Log2((uint)(bufferSize - 1 | 15)) - 3;

        /// <summary>
        /// Bucket 0 holds 16 and each index doubles it, so index 2 gives 64.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static int GetMaxSizeForBucket(Int32 binIndex) => 16 << binIndex;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
        [SuppressUnmanagedCodeSecurity]
        unsafe extern static int GetEnvironmentVariableW(string lpName, char* lpBuffer, int nSize);
        
        [SecuritySafeCritical]
        internal static unsafe bool GetBoolValueWithFallbacks(string environmentName, bool defaultValue)
        {
            const int MaxEnvPath = 32;
            char* c = stackalloc char[MaxEnvPath];
            // The call returns the length in characters when the value fits, 0 when the variable
            // is unset, and the size needed when it exceeds the 32-character buffer, so the last
            // two match no case below and defaultValue is returned.
            var l = GetEnvironmentVariableW(environmentName, c, MaxEnvPath);

            var d2 = (ulong*)c;

            if (l == 1 && (*((ushort*)c) == '1' ))
                return true;
            if (l == 1 && (*((ushort*)c) == '0'))
                return false;

            // Reads the first four UTF-16 characters as one 64-bit value; OR-ing 0x20 into each
            // character folds ASCII upper case to lower case before the compare, and the
            // five-character case also checks the fifth character.
            if (l == 4 && ((*d2 | 0x0020002000200020) == 0x0065007500720074) )
                return true;
            if (l == 5 && ((*d2 | 0x0020002000200020) == 0x0073006C00610066) && ((*((ushort*)(c + 4)) | 0x0020) == 'e'))
                return false;
            
            return defaultValue;
        }
    }
}
