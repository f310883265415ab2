/*
 * Caches default(T) as an object, once per type T.
 */
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    internal static class Default<T>
    {
        public static readonly object Value;

        [SkipLocalsInit]
        static Default() =>
            Value = default(T);
    }
}
