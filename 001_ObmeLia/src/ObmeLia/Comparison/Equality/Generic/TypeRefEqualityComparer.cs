/*
 * Compares type references by name and namespace, then by resolution scope. A scope that is not a
 * TypeRef goes to an IResolutionScopeEqualityComparer built with the same flags. When both scopes
 * are TypeRefs, comparison recurses up the nesting chain with a lazily created reference-identity
 * set that ends cycles in false. The hash folds in name, namespace and scope tag, which equal
 * references share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Collections.Hashing;
namespace ObmeLia.Comparison.Equality.Generic
{
	public sealed class TypeRefEqualityComparer : EqualityComparerBase<TypeRef, TypeRefEqualityComparer>
	{
		readonly AssemblyNameComparerFlags flags;

		public AssemblyNameComparerFlags Flags
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => flags;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TypeRefEqualityComparer(AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) => this.flags = flags;

		[SkipLocalsInit]
		public override bool Equals(TypeRef a, TypeRef b)
		{
			HashSet<TypeRef> recursionTracker = null;
			return _Equals(a, b, ref recursionTracker);
		}
		[SkipLocalsInit]
		bool _Equals(TypeRef a, TypeRef b, [AllowNull] ref HashSet<TypeRef> recursionTracker)
		{
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;

			if (!NameComparerX.Equals(a.Name, b.Name)) return false;
			if (!NameComparerX.Equals(a.Namespace, b.Namespace)) return false;

			var ars = a.ResolutionScope;
			var brs = b.ResolutionScope;

			// Null and non-TypeRef scopes on a's side are left entirely to that comparer,
			// including the case where only b's scope is a TypeRef.
			if (!(ars is TypeRef ar)) return new IResolutionScopeEqualityComparer(flags).Equals(ars, brs);
			
			if (!(brs is TypeRef br)) return false;

			recursionTracker ??= new HashSet<TypeRef>(ReferenceEqualityComparer.Default);
			// As in the TypeDef comparer, | adds both references, and false means both were
			// already seen.
			if (!(recursionTracker.Add(a) | recursionTracker.Add(b)))
				return false;

			return _Equals(ar, br, ref recursionTracker);

		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(TypeRef a) => (a is null) ? 0 : HashCode.Combine(StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.Name)), StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.Namespace)), (a.ResolutionScope?.ResolutionScopeTag??-1) + 1);
		public static readonly TypeRefEqualityComparer Default = new TypeRefEqualityComparer();
	}
}
