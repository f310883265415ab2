using System;
using System.Security;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Keys match when their type references are equal. Type scope is not compared, so the same
    /// type referenced from different assemblies counts as one key.
    /// </summary>
    sealed class PendingTypeDefEqualityComparer : EqualityComparerBase<PendingTypeDefKey>
    {
        public static readonly PendingTypeDefEqualityComparer Default = new PendingTypeDefEqualityComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        PendingTypeDefEqualityComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(PendingTypeDefKey value, PendingTypeDefKey comparand)
        {
            ITypeDefOrRef x = value.Key;
            ITypeDefOrRef y = comparand.Key;

            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // Each call builds a new SigComparer with the same options as the hash below, which
            // keeps Equals and GetHashCode consistent.
            var comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes);
            return comparer.Equals(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(PendingTypeDefKey value)
        {
            ITypeDefOrRef comparable = value.Key;
            if (comparable is null)
                return 0;

            string name = UTF8String.ToSystemStringOrEmpty(comparable.Name);
            string fullNamespace = UTF8String.ToSystemStringOrEmpty(comparable.Namespace);

            // The hash mixes name, namespace and whether the type is nested, using multiply-by-397
            // then XOR. Types that compare equal share all three values, so they share a hash.
            return ((int)StringHash.ComputeHash(8U, name) * 397 ^ (int)StringHash.ComputeHash(8U, fullNamespace)) * 397 ^ (value.Key.DeclaringType == null).GetHashCode();
        }
    }
}
