/*
 * Holds two scope comparers: IScopeEqualityComparer dispatches on ScopeType and
 * IResolutionScopeEqualityComparer on ResolutionScopeTag. Each routes a matching kind to the
 * assembly, module or type-ref comparer and applies its AssemblyNameComparerFlags to assembly and
 * module-definition checks. Values of different kinds are never equal, and GetHashCode switches on
 * the same kind as Equals, so equal values hash alike. Null hashes to 0, and two nulls are equal
 * through the reference check.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
namespace ObmeLia.Comparison.Equality.Generic
{
	public sealed class IScopeEqualityComparer : EqualityComparerBase<IScope, IScopeEqualityComparer>
	{
		readonly AssemblyNameComparerFlags flags;

		public AssemblyNameComparerFlags Flags
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => flags;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IScopeEqualityComparer(AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) => this.flags = flags;

		[SkipLocalsInit]
		public override bool Equals(IScope a, IScope b)
		{
			if (ReferenceEquals(a, b))
				return true;
			// A kind mismatch returns false before any cast, so each cast below runs only when
			// both sides report the same kind.
			if (!(a is null) && !(b is null) && a.ScopeType == b.ScopeType)
			{
				switch (a.ScopeType)
				{
					case ScopeType.AssemblyRef:
						return AssemblyComparerX.Equals((IAssembly)a, (IAssembly)b, flags);
					case ScopeType.ModuleRef:
						// Module references are compared without the flags, unlike module
						// definitions.
						return ModuleEqualityComparerX.Equals((ModuleRef)a, (ModuleRef)b);
					case ScopeType.ModuleDef:
						return ModuleEqualityComparerX.Equals((ModuleDef)a, (ModuleDef)b, flags);
					default:
						// Remaining scope kinds fall back to a case-insensitive name match, paired
						// with the case-insensitive hash in GetHashCode.
						return NameComparerX.EqualsIgnoreCase(a.ScopeName, b.ScopeName);
				}
			}
			return false;
		}

		[SkipLocalsInit]
		public override int GetHashCode(IScope a)
		{
			if (a is null) return 0;

			switch (a.ScopeType)
			{
				case ScopeType.AssemblyRef:
					return AssemblyComparerX.GetHashCode((IAssembly)a, flags);
				case ScopeType.ModuleRef:
					return ModuleEqualityComparerX.GetHashCode((ModuleRef)a);
				case ScopeType.ModuleDef:
					return ModuleEqualityComparerX.GetHashCode((IModule)a, flags);
				default:
					return NameComparerX.GetHashCodeIgnoreCase(a.ScopeName);
			}
		}
		/// <summary>
		/// This field has the type of this class.
		/// </summary>
		public static new readonly IScopeEqualityComparer Default = new IScopeEqualityComparer();
	}
	public sealed class IResolutionScopeEqualityComparer : EqualityComparerBase<IResolutionScope, IResolutionScopeEqualityComparer>
	{
		readonly AssemblyNameComparerFlags flags;
		readonly TypeRefEqualityComparer typeRefComparer;
		public AssemblyNameComparerFlags Flags
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => flags;
		}

		/// <summary>
		/// The flags are stored first, and the same value then builds the nested
		/// TypeRefEqualityComparer, so type-ref scopes follow identical assembly rules.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IResolutionScopeEqualityComparer(AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) =>
			typeRefComparer = new TypeRefEqualityComparer(this.flags = flags);

		[SkipLocalsInit]
		public override bool Equals(IResolutionScope a, IResolutionScope b)
		{
			if (ReferenceEquals(a, b))
				return true;
			if (!(a is null) && !(b is null) && a.ResolutionScopeTag == b.ResolutionScopeTag)
			{
				switch (a.ResolutionScopeTag)
				{
					// The casts map tags to kinds: 0 module definition, 1 module reference, 2
					// assembly, 3 type reference.
					case 0:
						return ModuleEqualityComparerX.Equals((ModuleDef)a, (ModuleDef)b, flags);
					case 1:
						return ModuleEqualityComparerX.Equals((ModuleRef)a, (ModuleRef)b);
					case 2:
						return AssemblyComparerX.Equals((IAssembly)a, (IAssembly)b, flags);
					case 3:
						return typeRefComparer.Equals((TypeRef)a, (TypeRef)b);
					default:
						// A tag outside 0 to 3 throws instead of returning false; this point is
						// reached only when both tags are equal.
						throw Error.ArgumentOutOfRangeException_Range("ResolutionScopeTag", 0, 3, a.ResolutionScopeTag);
				}
			}
			return false;
		}

		[SkipLocalsInit]
		public override int GetHashCode(IResolutionScope a)
		{
			if (a is null) return 0;

			switch (a.ResolutionScopeTag)
			{
				case 0:
					return ModuleEqualityComparerX.GetHashCode((IModule)a, flags);
				case 1:
					return ModuleEqualityComparerX.GetHashCode((ModuleRef)a);
				case 2:
					return AssemblyComparerX.GetHashCode((IAssembly)a, flags);
				case 3:
					return typeRefComparer.GetHashCode((TypeRef)a);
				default:
					// Same range rule as Equals, so an out-of-range tag also throws when hashed.
					throw Error.ArgumentOutOfRangeException_Range("ResolutionScopeTag", 0, 3, a.ResolutionScopeTag);
			}
		}
		public static readonly IResolutionScopeEqualityComparer Default = new IResolutionScopeEqualityComparer();
	}

}
