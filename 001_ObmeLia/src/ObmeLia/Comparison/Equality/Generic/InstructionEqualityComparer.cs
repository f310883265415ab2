/*
 * Compares IL instructions by identity: Default hands out one shared _Default whose Equals accepts
 * only the very same Instruction object and whose hash is the object-identity hash, so two
 * instructions with the same opcode and operand still count as different. Subclasses replace both
 * abstract members to compare by content instead.
 */
using System;

using System.Runtime.CompilerServices;

using dnlib.DotNet.Emit;

namespace ObmeLia.Comparison.Equality.Generic {
	public abstract class InstructionEqualityComparer : EqualityComparerBase<Instruction, InstructionEqualityComparer> {
		public static InstructionEqualityComparer Default {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _Default.Default;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected InstructionEqualityComparer() {}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public abstract override bool Equals(Instruction a, Instruction b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public abstract override int  GetHashCode(Instruction a);

		private sealed class _Default : InstructionEqualityComparer {
			/// <summary>
			/// The single shared instance; its Equals(object) accepts any _Default, so every
			/// reference obtained through Default compares equal to the others.
			/// </summary>
			public static readonly _Default Default = new _Default();

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private _Default() {}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override bool Equals(Instruction a, Instruction b) => ReferenceEquals( a, b );

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override int GetHashCode(Instruction a) => RuntimeHelpers.GetHashCode( a );

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override bool Equals(object o) => o is _Default;
		}
	}

}
