/*
 * Compares type definitions level by level: name, namespace and module (under the stored flags)
 * must match, and then the declaring types are compared the same way up the nesting chain. A
 * reference-identity set is created only once a pair passes those checks and records visited
 * types, so a cycle ends in false instead of endless recursion. The hash uses name, namespace and
 * whether a declaring type exists, which equal types always share. Modules are not hashed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Collections.Hashing;
namespace ObmeLia.Comparison.Equality.Generic
{
	public sealed class TypeDefEqualityComparer : EqualityComparerBase<TypeDef, TypeDefEqualityComparer>
	{
		readonly AssemblyNameComparerFlags flags;

		public AssemblyNameComparerFlags Flags
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => flags;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TypeDefEqualityComparer(AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) => this.flags = flags;


		[SkipLocalsInit]
		public override bool Equals(TypeDef a, TypeDef b)
		{
			HashSet<TypeDef> recursionTracker = null;
			return _Equals(a, b, ref recursionTracker);
		}
		
		[SkipLocalsInit]
		bool _Equals(TypeDef a, TypeDef b, [AllowNull]ref HashSet<TypeDef> recursionTracker)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;

			if (!NameComparerX.Equals(a.Name, b.Name)) return false;
			if (!NameComparerX.Equals(a.Namespace, b.Namespace)) return false;
			if (!ModuleEqualityComparerX.Equals(a.Module, b.Module, flags)) return false;

			recursionTracker ??= new HashSet<TypeDef>(ReferenceEqualityComparer.Default);
			// The non-short-circuit | adds both types, so the check fails only when both were
			// already visited, for example when the same pair comes round again in a cycle.
			if (!(recursionTracker.Add(a) | recursionTracker.Add(b)))
				return false;

			return _Equals(a.DeclaringType, b.DeclaringType, ref recursionTracker);

		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(TypeDef a) => (a is null) ? 0 : HashCode.Combine(StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.Name)), StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.Namespace)), a.DeclaringType is null ? 0 : 1);
		public static readonly TypeDefEqualityComparer Default = new TypeDefEqualityComparer();
	}
}
