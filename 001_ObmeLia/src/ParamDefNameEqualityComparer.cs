using dnlib.DotNet;
using System;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Matches by parameter name only; the type part of the pair is ignored, so parameters of different
/// types with one name are equal.
/// </summary>
internal sealed class ParamDefNameEqualityComparer : EqualityComparerBase<(TypeSig _, ParamDef pd)> {

	[MethodImpl(AggressiveInlining)]
	private ParamDefNameEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals((TypeSig _, ParamDef pd) value, (TypeSig _, ParamDef pd) comparand) {
		return Equals(value.pd, comparand.pd);
	}

	[MethodImpl(AggressiveInlining)]
	private static bool Equals(ParamDef value, ParamDef comparand) {
		return value == (object)comparand || (value != null && comparand != null && UTF8String.Equals(value.Name, comparand.Name));
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode((TypeSig _, ParamDef pd) value) {
		// Item2 is the same field as pd.
		ParamDef pd = value.Item2;
		return pd != null ? UTF8String.GetHashCode(pd.Name) : 0;
	}

	public static readonly ParamDefNameEqualityComparer Default = new ParamDefNameEqualityComparer();
}
