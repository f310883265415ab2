using dnlib.DotNet;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;
/// <summary>
/// Constraints match by signature, with comparisons tied to the source module. Hashing uses other
/// options than equality, and must give equal hashes for any entries that Equals matches, or a
/// hashed set misses them.
/// </summary>
internal sealed class GenericParamConstraintEqualityComparer : EqualityComparerBase<GenericParamConstraint> {

	private const SigComparerOptions Equality = (SigComparerOptions)0x8801E0;
	private const SigComparerOptions Signature = (SigComparerOptions)0x880101;

	private readonly ModuleDef source;

	[MethodImpl(AggressiveInlining)]
	public GenericParamConstraintEqualityComparer(ModuleDef source) {
		this.source = source;
	}

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(GenericParamConstraint value, GenericParamConstraint comparand) {
		return value == (object)comparand || (value != null && comparand != null && new SigComparer(Equality, source).Equals(value.Constraint, comparand.Constraint));
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(GenericParamConstraint value) {
		return value != null ? new SigComparer(Signature, source).GetHashCode(value.Constraint) : 0;
	}

}
