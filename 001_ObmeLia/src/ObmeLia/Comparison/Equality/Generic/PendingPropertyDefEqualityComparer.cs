/*
 * Compares pending properties by ValueOrKey with dnlib's SigComparer. Its fixed options include
 * the property's declaring type and the assembly public key token, version and locale, and skip
 * return types and modifiers. A new SigComparer is created for every call, and the static
 * overloads give the same rules for any IMemberRef.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;
namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class PendingPropertyDefEqualityComparer : EqualityComparerBase<PendingPropertyDef, PendingPropertyDefEqualityComparer>
	{
		const SigComparerOptions Options = SigComparerOptions.ComparePropertyDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.DontCompareReturnType | SigComparerOptions.IgnoreModifiers;

		public static readonly PendingPropertyDefEqualityComparer Default = new PendingPropertyDefEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		PendingPropertyDefEqualityComparer() { }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(PendingPropertyDef a, PendingPropertyDef b) => Equals(a.ValueOrKey, b.ValueOrKey);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(PendingPropertyDef a) => GetHashCode(a.ValueOrKey);

		[SkipLocalsInit]
		public static bool Equals(IMemberRef v, IMemberRef c)
		{
			// Identity and null checks come first: two nulls are equal, one null is unequal, and
			// null hashes to 0 below.
			if (ReferenceEquals(v, c)) return true;
			if (v is null || c is null) return false;
			return new SigComparer(Options).Equals(v, c);

		}
		[SkipLocalsInit]
		public static int GetHashCode(IMemberRef v) => (v is null) ? 0 : new SigComparer(Options).GetHashCode(v);
	}
}
