using System.Runtime.CompilerServices;
using RuntimeTypeHandle = System.RuntimeTypeHandle;

namespace ObmeLia
{
    /// <summary>
    /// Caches nothing; each read evaluates typeof(T).TypeHandle for the closed generic.
    /// </summary>
    static class TypeOf<T>
    {
        public static RuntimeTypeHandle Handle
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => typeof(T).TypeHandle;
        }
    }
}
