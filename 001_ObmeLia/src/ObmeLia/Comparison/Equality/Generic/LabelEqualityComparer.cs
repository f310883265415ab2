/*
 * Compares labels by name with NameComparerX. The same object or two nulls count as equal, and a
 * single null counts as unequal. Hashing uses the name, and null gives 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;

namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class LabelEqualityComparer : EqualityComparerBase<Label>
	{
		public static readonly LabelEqualityComparer Default = new LabelEqualityComparer();
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		LabelEqualityComparer() { }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(Label a, Label b) => ReferenceEquals(a, b) || (!(a is null) && !(b is null) && NameComparerX.Equals(a.Name, b.Name));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(Label a) => a is null ? 0 : NameComparerX.GetHashCode(a.Name);
	}
}
