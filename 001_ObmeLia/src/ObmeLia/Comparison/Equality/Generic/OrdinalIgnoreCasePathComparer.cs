/*
 * A PathComparer that compares, equates and hashes normalized paths while ignoring letter case.
 * The public ToComparableValue passes true to PathX.GetComparableFullPath. The comparison route
 * passes false, so the string handed back to callers is not necessarily the one that gets
 * compared. Null input to ToComparableValue returns null.
 */
using ObmeLia.Extensions;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ObmeLia.Collections.Hashing;

namespace ObmeLia.Comparison.Equality.Generic
{
    internal sealed class OrdinalIgnoreCasePathComparer : PathComparer
    {
        public static readonly OrdinalIgnoreCasePathComparer Default = new OrdinalIgnoreCasePathComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private OrdinalIgnoreCasePathComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull("a")]
        public override string? ToComparableValue([AllowNull] string? a)
        {
            // Returns null for null, as the NotNullIfNotNull contract on the base declares.
            return a is null ? null : PathX.GetComparableFullPath(a, true);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override string ToComparableValueForComparison([DisallowNull] string a)
        {
            // This is the normalization that Compare, Equals and GetHashCode in PathComparer apply
            // before calling the Impl methods.
            return PathX.GetComparableFullPath(a, false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override int CompareImpl([DisallowNull] string a, [DisallowNull] string b)
        {
            return StringX.CompareOrdinalIgnoreCase(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override bool EqualsImpl([DisallowNull] string a, [DisallowNull] string b)
        {
            return StringX.EqualsIgnoreCase(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private protected override int GetHashCodeImpl([DisallowNull] string a)
        {
            // A case-insensitive hash is needed so that paths that EqualsImpl treats as equal also
            // hash alike. The result is cast from uint to int.
            return (int)StringHash.ComputeHashReverseWithLengthIgnoreCase(32U, a);
        }
    }
}
