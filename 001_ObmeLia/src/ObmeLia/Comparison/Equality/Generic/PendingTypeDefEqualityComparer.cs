using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;
namespace ObmeLia.Comparison.Equality.Generic
{
	/// <summary>
	/// Compares pending types through their value or key, using a fixed signature comparer that
	/// checks assembly token, version and locale but ignores modifiers and the type scope, which a
	/// pending type does not have yet.
	/// </summary>
	sealed class PendingTypeDefEqualityComparer : EqualityComparerBase<PendingTypeDef, PendingTypeDefEqualityComparer>
	{
		const SigComparerOptions Options = SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.DontCompareTypeScope;

		public static readonly PendingTypeDefEqualityComparer Default = new PendingTypeDefEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		PendingTypeDefEqualityComparer() { }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(PendingTypeDef a, PendingTypeDef b) => Equals(a?.ValueOrKey, b?.ValueOrKey);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(PendingTypeDef a) => GetHashCode(a?.ValueOrKey);

		[SkipLocalsInit]
		public static bool Equals(ITypeDefOrRef v, ITypeDefOrRef c)
		{
			if (ReferenceEquals(v, c)) return true;
			if (v is null || c is null) return false;
			return new SigComparer(Options).Equals(v, c);

		}
		[SkipLocalsInit]
		public static int GetHashCode(ITypeDefOrRef v) => (v is null) ? 0 : new SigComparer(Options).GetHashCode(v);
	}
}
