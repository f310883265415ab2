/*
 * Tells whether two type-definition lookup sources are the same. Modules are paired by
 * case-insensitive name plus their containing assemblies, and assemblies by a held
 * AssemblyComparer. Equals and GetHashCode over ITypeDefFinder route ModuleDef and AssemblyDef to
 * those rules and leave other kinds to their own Equals and GetHashCode. The assembly overloads
 * just forward to the held comparer, which Equals(object) also uses to decide whether two of these
 * comparers agree.
 */
using dnlib.DotNet;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic {
	public sealed class ITypeDefFinderEqualityComparer : EqualityComparerBase<ITypeDefFinder, ITypeDefFinderEqualityComparer>,
		IEqualityComparer<IAssembly>, IEqualityComparer<AssemblyDef>, IEqualityComparer<AssemblyRef>, IEqualityComparer<AssemblyNameInfo> {
		private readonly AssemblyComparer comparer;
		public AssemblyComparer Comparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return comparer; }
		}
		/// <summary>
		/// A null argument gets a fresh comparer with default flags, which equals
		/// AssemblyComparer.Default by flags under Equals(object).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ITypeDefFinderEqualityComparer(AssemblyComparer comparer = null) : base() { this.comparer = comparer ?? new AssemblyComparer(); }
		public override bool Equals(ITypeDefFinder a, ITypeDefFinder b) {
			if (ReferenceEquals(a, b)) return true;
			if (a is not null && b is not null) {
				// A ModuleDef only matches another ModuleDef of the same name; if b is any other
				// kind, or the names differ, control falls out to the final return false.
				if (a is ModuleDef x) {
					if (b is ModuleDef y && ModuleEqualityComparerX.NameEquals(x.Name, y.Name)) {
						// x.Assembly is an AssemblyDef, so this resolves to the AssemblyDef
						// overload below and uses the held comparer's flags.
						return Equals(x.Assembly, y.Assembly);
					}
				} else if (a is AssemblyDef x1 && b is AssemblyDef y1) {
					return Equals(x1, y1);
				} else return a.Equals(b);
			}
			return false;
		}
		public override int GetHashCode(ITypeDefFinder a) {
			if (a is null) return 0;
			if (a is ModuleDef x) {
				// Mirrors Equals: the name hash is case-insensitive like NameEquals, and the
				// assembly hash comes from the same held comparer, so modules that compare equal
				// hash alike.
				return Memory.Unsafe.CombineHash(ModuleEqualityComparerX.NameGetHashCode(x.Name), GetHashCode(x.Assembly));
			} else if (a is AssemblyDef x1) return GetHashCode(x1);
			return a.GetHashCode();
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(IAssembly a, IAssembly b) => comparer.Equals(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(IAssembly a) => comparer.GetHashCode(a);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyDef a, AssemblyDef b) => comparer.Equals(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyDef a) => comparer.GetHashCode(a);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyRef a, AssemblyRef b) => comparer.Equals(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyRef a) => comparer.GetHashCode(a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyNameInfo a, AssemblyNameInfo b) => comparer.Equals(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyNameInfo a) => comparer.GetHashCode(a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object o) => o is ITypeDefFinderEqualityComparer x && comparer.Equals(x.comparer);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() => Memory.Unsafe.CombineHash((nameof(ITypeDefFinderEqualityComparer)).GetHashCode(), comparer.GetHashCode());
	}
}
