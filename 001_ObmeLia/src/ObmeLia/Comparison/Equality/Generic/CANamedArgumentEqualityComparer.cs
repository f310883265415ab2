/*
 * Compares dnlib custom-attribute named arguments by passing both values, an opaque reader pointer
 * and the source and destination modules to EqualityX.CANamedArgumentEquals. Hashing depends only
 * on the argument. When the comparer is built with the two-argument constructor, dst stays null,
 * and EqualityX receives that null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
namespace ObmeLia.Comparison.Equality.Generic
{
	sealed class CANamedArgumentEqualityComparer : EqualityComparerBase<CANamedArgument, CANamedArgumentEqualityComparer>
	{
		readonly ModuleDef src;
		readonly ModuleDef dst;
		/// <summary>
		/// Stored only to pass through to EqualityX; nothing in this class reads through it.
		/// </summary>
		readonly unsafe void* reader;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe CANamedArgumentEqualityComparer(void* reader, ModuleDef src)
		{
			this.reader = reader;
			this.src = src;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe CANamedArgumentEqualityComparer(void* reader, ModuleDef src, ModuleDef dst)
		{
			this.reader = reader;
			this.src = src;
			this.dst = dst;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override unsafe bool Equals(CANamedArgument a, CANamedArgument b) => EqualityX.CANamedArgumentEquals(reader, a, b, src, dst);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(CANamedArgument a) => EqualityX.CANamedArgumentGetHashCode(a);
	}
}
