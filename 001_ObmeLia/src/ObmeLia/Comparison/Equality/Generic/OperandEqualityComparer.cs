/*
 * Compares instruction operands as plain objects: the shared Default routes Equals and GetHashCode
 * to Operand.Equals and Operand.GetHashCode. The explicit System.Collections.IEqualityComparer
 * members forward to the same overrides, so an instance can be handed over wherever a non-generic
 * comparer is expected, as InstructionOperandEqualityComparer does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using ObmeLia.ILSupport;
using dnlib.DotNet.Emit;

namespace ObmeLia.Comparison.Equality.Generic {

	public abstract class OperandEqualityComparer : EqualityComparerBase<object, OperandEqualityComparer>,
		IEqualityComparer {
		public static OperandEqualityComparer Default {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => _Default.Default;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected OperandEqualityComparer() {}

		public abstract override bool Equals(object a, object b);
		public abstract override int  GetHashCode(object a);


		#region System.Collections.IEqualityComparer
		/// <summary>
		/// Explicit implementation: calls through the non-generic interface reach the abstract
		/// override, so a subclass changes both paths at once.
		/// </summary>
		bool IEqualityComparer.Equals(object a, object b) => Equals( a, b );

		int IEqualityComparer.GetHashCode(object a) => GetHashCode( a );
		#endregion

		private sealed class _Default : OperandEqualityComparer {
			public static readonly _Default Default = new _Default();

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			private _Default() {}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override bool Equals(object a, object b) => Operand.Equals( a, b );

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override int GetHashCode(object a) => Operand.GetHashCode( a );

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public override bool Equals(object o) => o is _Default;
		}
	}

}
