/*
 * Compares (TypeSig, ParamDef) pairs on the parameter's name alone. The TypeSig item never takes
 * part in Equals or GetHashCode, so pairs whose parameters share a name match whatever their
 * signatures.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;

namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class ParamDefKeyNameEqualityComparer : EqualityComparerBase<(TypeSig, ParamDef), ParamDefKeyNameEqualityComparer>
	{
		public static readonly ParamDefKeyNameEqualityComparer Default = new ParamDefKeyNameEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		ParamDefKeyNameEqualityComparer() { }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals((TypeSig, ParamDef) a, (TypeSig, ParamDef) b) => _Equals(a.Item2, b.Item2);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static bool _Equals(ParamDef a, ParamDef b) => ReferenceEquals(a, b) || (!(a is null) && !(b is null) && NameComparerX.Equals(a.Name, b.Name));


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode((TypeSig, ParamDef) a) => a.Item2 is null ? 0 : NameComparerX.GetHashCode(a.Item2.Name);
	}
}
