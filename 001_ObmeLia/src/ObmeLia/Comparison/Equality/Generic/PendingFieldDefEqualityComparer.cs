/*
 * Compares pending fields by ValueOrKey with dnlib's SigComparer. Its fixed options check the
 * declaring type and the assembly public key token, version and locale, let private-scope fields
 * be compared, and ignore modifiers. Unlike the method, event and property comparers, it does not
 * set DontCompareReturnType. The static overloads expose the same rules for any IField.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;
namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class PendingFieldDefEqualityComparer : EqualityComparerBase<PendingFieldDef, PendingFieldDefEqualityComparer>
	{
		const SigComparerOptions Options = SigComparerOptions.CompareMethodFieldDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.PrivateScopeFieldIsComparable | SigComparerOptions.IgnoreModifiers;

		public static readonly PendingFieldDefEqualityComparer Default = new PendingFieldDefEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		PendingFieldDefEqualityComparer() { }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(PendingFieldDef a, PendingFieldDef b) => Equals(a.ValueOrKey, b.ValueOrKey);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(PendingFieldDef a) => GetHashCode(a.ValueOrKey);

		[SkipLocalsInit]
		public static bool Equals(IField v, IField c)
		{
			// Identity and null are short-circuited before a SigComparer is built, and null hashes
			// to 0 in GetHashCode below.
			if (ReferenceEquals(v, c)) return true;
			if (v is null || c is null) return false;
			return new SigComparer(Options).Equals(v, c);

		}
		[SkipLocalsInit]
		public static int GetHashCode(IField v) => (v is null) ? 0 : new SigComparer(Options).GetHashCode(v);
	}
}
