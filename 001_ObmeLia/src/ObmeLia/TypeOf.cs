using System.Runtime.CompilerServices;
using RuntimeTypeHandle = System.RuntimeTypeHandle;
using Type = System.Type;

namespace ObmeLia
{
    /// <summary>
    /// Caches nothing; each read evaluates typeof(T) or typeof(T).TypeHandle for the closed generic.
    /// </summary>
    static class TypeOf<T>
    {
        public static RuntimeTypeHandle Handle
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => typeof(T).TypeHandle;
        }

        public static Type Value
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => typeof(T);
        }
    }
}
