using System.Runtime.CompilerServices;
using ObmeLia.ILSupport;
using static System.Runtime.CompilerServices.MethodImplOptions;
/// <summary>
/// Labels match by name. Two labels with null names are equal, but hashing a label with a null name
/// throws.
/// </summary>
internal sealed class LabelEqualityComparer : EqualityComparerBase<Label> {

	[MethodImpl(AggressiveInlining)]
	private LabelEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(Label value, Label comparand) {
		return value == (object)comparand || (value != null && comparand != null && string.Equals(value.Name, comparand.Name));
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(Label value) {
		return value != null ? value.Name.GetHashCode() : 0;
	}

	public static readonly LabelEqualityComparer Default = new LabelEqualityComparer();
}
