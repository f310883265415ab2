using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    public sealed class RvaDataEqualityComparer :
        Comparison.Equality.Generic.EqualityComparerBase<RvaData, RvaDataEqualityComparer>
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataEqualityComparer() { }

        /// <summary>
        /// Errored blocks are never equal to anything except the very same instance, since their
        /// data may be incomplete.
        /// </summary>
        [SkipLocalsInit]
        public override bool Equals(RvaData a, RvaData b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a == null || b == null)
                return false;

            if (a.IsErrorOrContainsError() || b.IsErrorOrContainsError())
                return false;

            return Extensions.X.BlobEquals(a.Data, b.Data);
        }

        [SkipLocalsInit]
        public override int GetHashCode(RvaData a)
        {
            // All errored blocks hash to 0, which is consistent with Equals never matching them to
            // other blocks.
            if (a == null || a.IsErrorOrContainsError())
                return 0;

            return Comparison.Equality.Generic.EnumerableComparer<byte>.SequenceHashCode(a.Data, EqualityComparer<byte>.Default);
        }

        public static readonly RvaDataEqualityComparer Default = new RvaDataEqualityComparer();
    }
}
