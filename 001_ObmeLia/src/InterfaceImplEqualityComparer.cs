using dnlib.DotNet;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;
/// <summary>
/// Interface entries match by signature, with comparisons tied to the source module. Hashing uses
/// other options than equality, and must give equal hashes for any entries that Equals matches.
/// </summary>
internal sealed class InterfaceImplEqualityComparer : EqualityComparerBase<InterfaceImpl> {

	private const SigComparerOptions Equality = (SigComparerOptions)0x8801E0;
	private const SigComparerOptions Signature = (SigComparerOptions)0x880101;

	private readonly ModuleDef source;

	[MethodImpl(AggressiveInlining)]
	public InterfaceImplEqualityComparer(ModuleDef source) {
		this.source = source;
	}

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(InterfaceImpl value, InterfaceImpl comparand) {
		return value == (object)comparand || (value != null && comparand != null && new SigComparer(Equality, source).Equals(value.Interface, comparand.Interface));
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(InterfaceImpl value) {
		return value != null ? new SigComparer(Signature, source).GetHashCode(value.Interface) : 0;
	}

}
