using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Compares comparers with their own Equals, so with EqualityComparerBase two comparers of the same
/// type match.
/// </summary>
internal sealed class IEqualityComparerEqualityComparer<T> : EqualityComparerBase<IEqualityComparer<T>> {

	[MethodImpl(AggressiveInlining)]
	private IEqualityComparerEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(IEqualityComparer<T> obj, IEqualityComparer<T> comparand) {
		return (obj == comparand) || (obj != null && comparand != null && obj.Equals(comparand));
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(IEqualityComparer<T> obj) {
		return obj == null ? 0 : obj.GetHashCode();
	}

	public static readonly IEqualityComparerEqualityComparer<T> Default = new IEqualityComparerEqualityComparer<T>();

}
