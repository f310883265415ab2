/*
 * Compares IL instructions by content: two instructions match when their opcodes match and the
 * operand comparer, OperandEqualityComparer.Default unless one is passed in, accepts their
 * operands. Equals and GetHashCode derive the same opcode key and consult the same operand
 * comparer, so instructions that compare equal also hash alike whenever the operand comparer keeps
 * that rule itself. Two of these comparers are equal when their operand comparers are equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ObmeLia.Memory;

using System.Runtime.CompilerServices;

using dnlib.DotNet.Emit;

namespace ObmeLia.Comparison.Equality.Generic {
	public class InstructionOperandEqualityComparer : InstructionEqualityComparer {
		private static readonly InstructionOperandEqualityComparer _Default = new InstructionOperandEqualityComparer();

		public static InstructionOperandEqualityComparer Default {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _Default;
		}

		private readonly IEqualityComparer operandComparer;

		public IEqualityComparer OperandComparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => this.operandComparer;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public InstructionOperandEqualityComparer() {
			this.operandComparer = OperandEqualityComparer.Default;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public InstructionOperandEqualityComparer(IEqualityComparer operandComparer = null) {
			// Passing null here falls back to the shared operand comparer, so the field is never
			// left null.
			this.operandComparer = operandComparer ?? OperandEqualityComparer.Default;
		}

		public override bool Equals(Instruction a, Instruction b) {
			if (ReferenceEquals(a, b)) return true;
			// The opcode key is the Code value plus one, with 0 for a missing opcode, so a null
			// opcode never matches Nop (Code 0, key 1); a null instruction is unequal to any
			// non-null one.
			if (ReferenceEquals(a, null) || ReferenceEquals(b, null) || (a.OpCode == null ? 0 : (int)a.OpCode.Code + 1) != (b.OpCode == null ? 0 : (int)b.OpCode.Code + 1)) return false;

			return this.operandComparer.Equals(a.Operand, b.Operand);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(Instruction a) {
			// A null instruction hashes to 0, in line with Equals treating two nulls as the same
			// reference.
			if (ReferenceEquals(a, null)) return 0;
			return (a.OpCode == null ? 0 : (int)a.OpCode.Code + 1).CombineHash(this.operandComparer.GetHashCode(a.Operand));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object o) => o is InstructionOperandEqualityComparer && this.operandComparer.Equals(((InstructionOperandEqualityComparer)o).operandComparer);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() => this.GetType().Name.GetHashCode() * 1610612741 ^operandComparer.GetHashCode();
	}

}
