using System.Collections.Generic;
using System.Runtime.CompilerServices;

using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Comparers that are equal when they are of the same type, so two instances count as one comparer.
/// </summary>
internal abstract class EqualityComparerBase<T> : EqualityComparer<T> {

	[MethodImpl(AggressiveInlining)]
	protected EqualityComparerBase() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(object obj) {
		return obj != null && GetType().IsInstanceOfType(obj);
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode() {
		return GetType().Name.GetHashCode();
	}
}
