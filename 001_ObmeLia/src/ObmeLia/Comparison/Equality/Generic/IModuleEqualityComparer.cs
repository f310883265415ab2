/*
 * Adapts ModuleEqualityComparerX to the generic comparer base for IModule values, using
 * SigComparerOptions fixed at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Memory;
namespace ObmeLia.Comparison.Equality.Generic
{
	public sealed class IModuleEqualityComparer : EqualityComparerBase<IModule, IModuleEqualityComparer>
	{
		/// <summary>
		/// The same options go to both Equals and GetHashCode, which keeps equal modules hashing
		/// alike.
		/// </summary>
		readonly SigComparerOptions options;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IModuleEqualityComparer(SigComparerOptions options) => this.options = options;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(IModule a, IModule b) => ModuleEqualityComparerX.Equals(a, b, options);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(IModule a) => ModuleEqualityComparerX.GetHashCode(a, options);
	}
}
