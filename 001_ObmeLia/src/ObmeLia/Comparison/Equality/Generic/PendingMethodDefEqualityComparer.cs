/*
 * Compares pending methods by ValueOrKey with dnlib's SigComparer. Its fixed options cover the
 * declaring type and the assembly public key token, version and locale, allow private-scope
 * methods, and ignore return types and modifiers, so methods that differ only in return type count
 * as equal. The static overloads apply the same rules to IMethodDefOrRef values.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;
namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class PendingMethodDefEqualityComparer : EqualityComparerBase<PendingMethodDef, PendingMethodDefEqualityComparer>
	{
		const SigComparerOptions Options = SigComparerOptions.CompareMethodFieldDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.DontCompareReturnType | SigComparerOptions.PrivateScopeMethodIsComparable | SigComparerOptions.IgnoreModifiers;

		public static readonly PendingMethodDefEqualityComparer Default = new PendingMethodDefEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		PendingMethodDefEqualityComparer() { }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(PendingMethodDef a, PendingMethodDef b) => Equals(a.ValueOrKey, b.ValueOrKey);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(PendingMethodDef a) => GetHashCode(a.ValueOrKey);

		[SkipLocalsInit]
		public static bool Equals(IMethodDefOrRef v, IMethodDefOrRef c)
		{
			// Identity and null are handled before a SigComparer is built, and GetHashCode
			// likewise maps null to 0.
			if (ReferenceEquals(v, c)) return true;
			if (v is null || c is null) return false;
			// The cast selects SigComparer's IMethod overload, so definitions and references are
			// both compared as methods.
			return new SigComparer(Options).Equals((IMethod)v, (IMethod)c);
		}


		[SkipLocalsInit]
		public static int GetHashCode(IMethodDefOrRef v) => (v is null) ? 0 : new SigComparer(Options).GetHashCode((IMethod)v);
	}
}
