using System.Collections;
using dnlib.DotNet.Emit;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Runtime.CompilerServices;

/// <summary>
/// Matches instructions by identity; the offset is only a hash, so instructions that share an
/// offset still differ.
/// </summary>
internal sealed class InstructionEqualityComparer : EqualityComparerBase<Instruction>, IEqualityComparer {

	[MethodImpl(AggressiveInlining)]
	private InstructionEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(Instruction instr, Instruction comparand) {
		return instr == (object)comparand;
	}

	[MethodImpl(AggressiveInlining)]
	bool IEqualityComparer.Equals(object obj, object comparand) {
		return obj == comparand;
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(Instruction instr) {
		// Offsets above int.MaxValue wrap to a negative hash, which is still a valid hash.
		return instr is null ? 0 : (int)instr.Offset;
	}

	[MethodImpl(AggressiveInlining)]
	int IEqualityComparer.GetHashCode(object obj) {
		return obj is Instruction i ? (int)i.Offset : 0;
	}

	public static readonly InstructionEqualityComparer Default = new InstructionEqualityComparer();

}
