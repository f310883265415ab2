/*
 * Compares CommandArg values on both Arg and Name, each with its own string comparer that defaults
 * to StringComparer2.Ordinal. GetHashCode merges the two per-field hashes with CombineHash, so it
 * stays consistent with Equals as long as each string comparer is. Two comparer instances are
 * themselves equal when they share a type, pass the base check and hold equal string comparers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport;
using ObmeLia.Memory;
namespace ObmeLia.Comparison.Equality.Generic
{
	using static ObmeLia.Memory.Unsafe;

	public class CommandArgEqualityComparer : EqualityComparerBase<CommandArg, CommandArgEqualityComparer>
	{
		readonly IEqualityComparer<string> argComparer;
		readonly IEqualityComparer<string> nameComparer;
		public IEqualityComparer<string> ArgComparer
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => argComparer;
		}
		public IEqualityComparer<string> NameComparer
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => nameComparer;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CommandArgEqualityComparer(IEqualityComparer<string> argComparer = null, IEqualityComparer<string> nameComparer = null)
		{
			// Null arguments fall back to ordinal comparison, so neither field is ever null after
			// construction.
			this.argComparer = argComparer ?? StringComparer2.Ordinal;
			this.nameComparer = nameComparer ?? StringComparer2.Ordinal;
		}

		public override bool Equals(CommandArg a, CommandArg b) => argComparer.Equals(a.Arg, b.Arg) && nameComparer.Equals(a.Name, b.Name);

		public override int GetHashCode(CommandArg a) => Memory.Unsafe.CombineHash(argComparer.GetHashCode(a.Arg), nameComparer.GetHashCode(a.Name));

		/// <summary>
		/// The casts run only after the type test has passed, so any other object yields false.
		/// </summary>
		public override bool Equals(object o) => o is CommandArgEqualityComparer && base.Equals(o) && argComparer.Equals(((CommandArgEqualityComparer)o).argComparer) && nameComparer.Equals(((CommandArgEqualityComparer)o).nameComparer);

		public override int GetHashCode() => Memory.Unsafe.CombineHash(base.GetHashCode(), Memory.Unsafe.CombineHash(argComparer.GetHashCode(), nameComparer.GetHashCode()));
	}
}
