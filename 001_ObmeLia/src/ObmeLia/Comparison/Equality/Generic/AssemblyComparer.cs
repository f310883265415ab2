/*
 * Wraps the static assembly comparison in AssemblyComparerX as an instance comparer that carries
 * one AssemblyNameComparerFlags value, so the same rules can be handed to dictionaries, sets and
 * sorts over IAssembly, AssemblyDef, AssemblyRef or AssemblyNameInfo. Every Compare, Equals and
 * GetHashCode overload forwards both arguments plus the stored flags. Equals and GetHashCode also
 * pass false as a fourth argument, the slot that ModuleEqualityComparerX fills with its
 * mscorlibIsNotSpecial value. Four shared instances cover common flag sets, and new instances can
 * be built with any flags.
 */
using dnlib.DotNet;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic {
	public class AssemblyComparer : ComparerEqualityComparerBase<IAssembly, AssemblyComparer>,
		IEqualityComparer<AssemblyDef>, IEqualityComparer<AssemblyRef>, IEqualityComparer<AssemblyNameInfo> {
		/// <summary>
		/// Set once at construction and read by every comparison, so an instance's behaviour never
		/// changes after it is built.
		/// </summary>
		private readonly AssemblyNameComparerFlags flags;

		private static readonly AssemblyComparer _Default = new AssemblyComparer();
		/// <summary>
		/// Built with the same default flags as _Default. It therefore compares exactly like
		/// Default and counts as equal to it under Equals(object), though it is a separate object.
		/// </summary>
		private static readonly AssemblyComparer _FullNameTokenComparer = new AssemblyComparer();
		/// <summary>
		/// Sets only the Name, Version and PublicKeyToken flags.
		/// </summary>
		private static readonly AssemblyComparer _NameVersionTokenComparer = new AssemblyComparer(AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version | AssemblyNameComparerFlags.PublicKeyToken);
		private static readonly AssemblyComparer _AllComparer = new AssemblyComparer(AssemblyNameComparerFlags.All);

		public static AssemblyComparer Default {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _Default; }
		}
		public static AssemblyComparer FullNameTokenComparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _FullNameTokenComparer; }
		}
		public static AssemblyComparer NameVersionTokenComparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _NameVersionTokenComparer; }
		}
		public static AssemblyComparer AllComparer {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return _AllComparer; }
		}
		public AssemblyNameComparerFlags Flags {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return flags; }
		}

		/// <summary>
		/// Leaving out flags gives AssemblyComparerX.DefaultComparerFlags, the same set the Default
		/// and FullNameTokenComparer instances hold.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public AssemblyComparer(AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) : base() { this.flags = flags; }


		/// <summary>
		/// Ordering passes only the flags; the false argument given to Equals and GetHashCode has
		/// no counterpart here.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int Compare(IAssembly a, IAssembly b) => AssemblyComparerX.Compare(a, b, flags);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(IAssembly a, IAssembly b) => AssemblyComparerX.Equals(a, b, flags, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode(IAssembly a) => AssemblyComparerX.GetHashCode(a, flags, false);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Compare(AssemblyDef a, AssemblyDef b) => AssemblyComparerX.Compare(a, b, flags);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyDef a, AssemblyDef b) => AssemblyComparerX.Equals(a, b, flags, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyDef a) => AssemblyComparerX.GetHashCode(a, flags, false);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Compare(AssemblyRef a, AssemblyRef b) => AssemblyComparerX.Compare(a, b, flags);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyRef a, AssemblyRef b) => AssemblyComparerX.Equals(a, b, flags, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyRef a) => AssemblyComparerX.GetHashCode(a, flags, false);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int Compare(AssemblyNameInfo a, AssemblyNameInfo b) => AssemblyComparerX.Compare(a, b, flags);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(AssemblyNameInfo a, AssemblyNameInfo b) => AssemblyComparerX.Equals(a, b, flags, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int GetHashCode(AssemblyNameInfo a) => AssemblyComparerX.GetHashCode(a, flags, false);

		/// <summary>
		/// Two comparers are equal when their flags match, whatever the instance, so separately
		/// built comparers with the same flags can stand in for one another as keys.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object o) => o is AssemblyComparer a && flags == a.flags;
		/// <summary>
		/// Mixes the base hash with the flags, so comparers that differ only in flags usually hash
		/// apart while equal-flag comparers hash alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() => Memory.Unsafe.CombineHash(base.GetHashCode(), (int)flags);
	}
}
