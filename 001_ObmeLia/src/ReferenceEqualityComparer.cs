using System.Collections;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Compares by identity. The generic GetHashCode returns 1 for every non-null value, so equal
/// objects always share a hash but all fall into one bucket.
/// </summary>
internal sealed class ReferenceEqualityComparer<T> : EqualityComparerBase<T>, IEqualityComparer where T : class {

	[MethodImpl(AggressiveInlining)]
	private ReferenceEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(T obj, T comparand) {
		return obj == (object)comparand;
	}

	[MethodImpl(AggressiveInlining)]
	bool IEqualityComparer.Equals(object obj, object comparand) {
		return obj == comparand;
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(T obj) {
		return obj == null ? 0 : 1;
	}

	[MethodImpl(AggressiveInlining)]
	int IEqualityComparer.GetHashCode(object obj) {
		return obj == null ? 0 : RuntimeHelpers.GetHashCode(obj);
	}

	public static readonly ReferenceEqualityComparer<T> Default = new ReferenceEqualityComparer<T>();
}
