using System;
using System.Linq;
using System.Security;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A pending method is identified by its Value when that is set, and by its Key otherwise.
    /// </summary>
    sealed class PendingMethodDefEqualityComparer : EqualityComparerBase<PendingMethodDef>
    {
        public static readonly PendingMethodDefEqualityComparer Default = new PendingMethodDefEqualityComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        PendingMethodDefEqualityComparer()
        {
        }

        public override bool Equals(PendingMethodDef value, PendingMethodDef comparand)
        {
            IMethod x = value.Value ?? value.Key;
            IMethod y = comparand.Value ?? comparand.Key;

            if (ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // The declaring type, assembly token, version and locale are all compared.
            // PrivateScope methods are allowed to match.
            var comparer = new SigComparer(SigComparerOptions.CompareMethodFieldDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.PrivateScopeMethodIsComparable | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes);
            return comparer.Equals(x, y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(PendingMethodDef value)
        {
            // The hash starts as 0, so a pending method with neither Value nor Key hashes to 0.
            uint h = 0;
            IMethod comparable = value.Value ?? value.Key;
            if (comparable is null)
                return (int)h;

            string name = UTF8String.ToSystemStringOrEmpty(comparable.Name);
            h = StringHash.ComputeHash(8U, name);

            var methodSig = comparable.MethodSig;
            if (methodSig != null)
            {
                // Parameter count and generic parameter count are folded in only when a signature
                // exists. Each is mixed as h * 397 XOR the count.
                h = ((uint)(((int)(h * 397) ^ methodSig.Params.Count) * 397) ^ methodSig.GenParamCount);
            }

            var comparableDeclType = comparable.DeclaringType;
            // A method with no declaring type keeps the name-and-signature hash. Otherwise the
            // declaring type's name, namespace and nested flag are mixed in as well.
            if (comparableDeclType is null)
                return (int)h;

            string declTypeName = UTF8String.ToSystemStringOrEmpty(comparableDeclType.Name);

            string fullNamespace = UTF8String.ToSystemStringOrEmpty(comparableDeclType.Namespace);

            return (((int)h * 397 ^ (int)StringHash.ComputeHash(8U, declTypeName)) * 397 ^ (int)StringHash.ComputeHash(8U, fullNamespace)) * 397 ^ (comparableDeclType.DeclaringType == null).GetHashCode();
        }
    }
}
