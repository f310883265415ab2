/*
 * A case-sensitive PathComparer. ToComparableValue and the comparison route both call
 * PathX.GetComparableFullPath with false, so the value callers receive is the same string that
 * Compare, Equals and GetHashCode work on. Paths are compared, equated and hashed ordinally, so
 * letter case matters.
 */
using ObmeLia.Extensions;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ObmeLia.Collections.Hashing;

namespace ObmeLia.Comparison.Equality.Generic
{
    internal sealed class OrdinalPathComparer : PathComparer
    {
        public static readonly OrdinalPathComparer Default = new OrdinalPathComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private OrdinalPathComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull("a")]
        public override string? ToComparableValue([AllowNull] string? a)
        {
            // Gives null for null input. Any other input is normalized exactly as it is for
            // comparison.
            return a is null ? null : PathX.GetComparableFullPath(a, false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override string ToComparableValueForComparison([DisallowNull] string a)
        {
            return PathX.GetComparableFullPath(a, false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override int CompareImpl([DisallowNull] string a, [DisallowNull] string b)
        {
            // The comparison is ordinal, so paths differing only in case do not compare as 0.
            return StringX.CompareOrdinal(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override bool EqualsImpl([DisallowNull] string a, [DisallowNull] string b)
        {
            return StringX.Equals2(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override int GetHashCodeImpl([DisallowNull] string a)
        {
            // This hash is case-sensitive, matching EqualsImpl, so paths that differ only in case
            // usually hash differently. The result is cast from uint to int.
            return (int)StringHash.ComputeHashReverseWithLength(32U, a);
        }
    }
}
