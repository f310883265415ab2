/*
 * Pairs SetLocalPinned and FreePinnedLocal overloads for raw pointers, pointers passed by readonly
 * reference, values and readonly references. Every body is empty, so as written a call has no
 * effect beyond evaluating its argument.
 */
using System.Runtime.CompilerServices;

namespace ObmeLia.Internal
{
    internal static class IL
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void SetLocalPinned(void* local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void SetLocalPinned(in void* local) { }

        /// <summary>
        /// The unmanaged constraint is what makes T* a legal pointer type; in passes the pointer
        /// variable by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void SetLocalPinned<T>(in T* local) where T : unmanaged { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetLocalPinned<T>(T local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetLocalPinned<T>(in T local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void FreePinnedLocal(void* local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void FreePinnedLocal(in void* local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe void FreePinnedLocal<T>(in T* local) where T : unmanaged { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FreePinnedLocal<T>(T local) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void FreePinnedLocal<T>(in T local) { }
    }
}
