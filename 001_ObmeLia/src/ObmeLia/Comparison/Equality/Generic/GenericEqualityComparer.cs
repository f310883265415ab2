/*
 * Provides one shared comparer per T that treats two nulls as equal and a null against a non-null
 * as unequal, and otherwise calls a.Equals(b); null hashes to 0. The non-generic holder exposes
 * the object instance that EnumerableComparer uses by default.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
    public sealed class GenericEqualityComparer<T>
        : EqualityComparerBase<T, GenericEqualityComparer<T>>
    {
        public static readonly GenericEqualityComparer<T> Default = new();

        [MethodImpl(_AggressiveInlining)]
        private GenericEqualityComparer() { }

        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(T? a, T? b)
            => a is not null ? b is not null && a.Equals(b) : b is null;

        [MethodImpl(_AggressiveInlining)]
        public override int GetHashCode(T? a)
            => a?.GetHashCode() ?? 0;
    }

    public static class GenericEqualityComparer
    {
        public static GenericEqualityComparer<object> Default
        {
            [MethodImpl(_AggressiveInlining)]
            get => GenericEqualityComparer<object>.Default;
        }
    }
}
