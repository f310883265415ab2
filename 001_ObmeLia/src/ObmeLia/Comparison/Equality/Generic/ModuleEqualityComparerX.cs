/*
 * Decides whether two module references or definitions denote the same module, with every name
 * comparison and name hash going case-insensitively through NameComparerX. ModuleRef pairs match
 * on name alone. ModuleDef pairs must match on name and then on their assemblies through
 * AssemblyComparerX, under either SigComparerOptions or AssemblyNameComparerFlags. Before the
 * names are checked, a core library shortcut can declare the first modules of two core library
 * assemblies equal outright. The IModule overloads apply the assembly step only when both sides
 * are ModuleDef, and the hash overloads hash a name alone.
 */
using dnlib.DotNet;
using ObmeLia.ILSupport;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic {
	//Single primitive comparison
	public static class ModuleEqualityComparerX {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasName(string name) => !Memory.Unsafe.IsNullOrEmpty(name);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasName(UTF8String name) => !UTF8String.IsNullOrEmpty(name);
		/// <summary>
		/// Case-insensitive like the NameEquals overloads, so names that differ only in letter case
		/// hash alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameGetHashCode(string a) => NameComparerX.GetHashCodeIgnoreCase(a);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameGetHashCode(UTF8String a) => NameComparerX.GetHashCodeIgnoreCase(a);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(string a, string b) => NameComparerX.EqualsIgnoreCase(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(UTF8String a, UTF8String b) => NameComparerX.EqualsIgnoreCase(a, b);
		/// <summary>
		/// The mixed overloads let a UTF8String name be compared with a string without the caller
		/// converting either side.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(UTF8String a, string b) => NameComparerX.EqualsIgnoreCase(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(string a, UTF8String b) => NameComparerX.EqualsIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(string a, string b) => NameComparerX.CompareIgnoreCase(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(UTF8String a, UTF8String b) => NameComparerX.CompareIgnoreCase(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(UTF8String a, string b) => NameComparerX.CompareIgnoreCase(a, b);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(string a, UTF8String b) => NameComparerX.CompareIgnoreCase(a, b);

		/// <summary>
		/// A ModuleRef carries no assembly, so two references with the same name in any letter case
		/// are equal; two nulls are equal, and one null is not.
		/// </summary>
		public static bool Equals(ModuleRef a, ModuleRef b) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			return NameEquals(a.Name, b.Name);
		}

		/// <summary>
		/// Reads the names alone and never looks at b's assembly, so a reference matches a
		/// definition of that name in any assembly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool EqualsIgnoreAssembly(ModuleRef a, ModuleDef b) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			return NameEquals(a.Name, b.Name);
		}

		/// <summary>
		/// The default options include MscorlibIsNotSpecial, so with them the shortcut below is
		/// skipped. The result is then the name check followed by AssemblyComparerX under the same
		/// options.
		/// </summary>
		[SkipLocalsInit]
		public static bool Equals(ModuleDef a, ModuleDef b, SigComparerOptions options = SigComparerOptions.CompareDeclaringTypes | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.DontCompareReturnType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.MscorlibIsNotSpecial | SigComparerOptions.DontCheckTypeEquivalence) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			var asm_a = a.Assembly;
			var asm_b = b.Assembly;
			// The MscorlibIsNotSpecial bit turns off the core library shortcut. Without it, the
			// first module of each assembly can match when both are the core library, even if
			// names or versions differ.
			if ((options & SigComparerOptions.MscorlibIsNotSpecial) == 0 && asm_a is not null && asm_b is not null) {
				//If they are the "primary" modules of their assemblies, and they are both CorLib, return true
				//The CorLib condition cannot be removed as there would be great risk of "interferring" between guest modules here
				IList<ModuleDef> modules = asm_a.Modules;
				// An assembly with no modules cannot take the shortcut, and checking Count first
				// keeps modules[0] from throwing.
				if (modules.Count != 0) {
					var m = modules[0];
					// Only main modules take the shortcut: a must be its assembly's first module
					// and b the first of its own. For example, two core library main modules with
					// different names and versions return true here and never reach the name
					// check.
					if (ReferenceEquals(a, m)) {
						modules = asm_b.Modules;
						if (modules.Count != 0 && ReferenceEquals(b, modules[0]))
							if (ILSupport.Extensions.X.IsCorLib2(asm_a, m) && ILSupport.Extensions.X.IsCorLib2(asm_b, modules[0])) {
								return true;
							}
					}
				}
			}
			// Names are checked before assemblies, so differently named modules are rejected
			// without running the assembly comparison.
			if (!NameEquals(a.Name, b.Name)) {
				return false;
			}
			return AssemblyComparerX.Equals(asm_a, asm_b, options);
		}

		/// <summary>
		/// Follows the same steps as the options overload, but the shortcut is governed by a bool
		/// that defaults to false. By default the shortcut is therefore on here, while it is off
		/// under the options overload's defaults. The bool is also passed on to AssemblyComparerX.
		/// </summary>
		[SkipLocalsInit]
		public static bool Equals(ModuleDef a, ModuleDef b, AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags, bool mscorlibIsNotSpecial = false) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			var asm_a = a.Assembly;
			var asm_b = b.Assembly;
			if (!mscorlibIsNotSpecial && asm_a is not null && asm_b is not null) {
				IList<ModuleDef> modules = asm_a.Modules;
				if (modules.Count != 0) {
					var m = modules[0];
					if (ReferenceEquals(a, m)) {
						modules = asm_b.Modules;
						if (modules.Count != 0 && ReferenceEquals(b, modules[0]))
							if (ILSupport.Extensions.X.IsCorLib2(asm_a, m) && ILSupport.Extensions.X.IsCorLib2(asm_b, modules[0])) {
								return true;
							}
					}
				}
			}
			if (!NameEquals(a.Name, b.Name)) {
				return false;
			}
			return AssemblyComparerX.Equals(asm_a, asm_b, flags, mscorlibIsNotSpecial);
		}

		/// <summary>
		/// Accepts any IModule, but only a ModuleDef supplies an assembly. For a ModuleRef or
		/// another module kind, the asm value stays null and the shortcut cannot apply.
		/// </summary>
		[SkipLocalsInit]
		public static bool Equals(IModule a, IModule b, SigComparerOptions options = SigComparerOptions.CompareDeclaringTypes | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.DontCompareReturnType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.MscorlibIsNotSpecial | SigComparerOptions.DontCheckTypeEquivalence) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			bool isMod_a = a is ModuleDef;
			bool isMod_b = b is ModuleDef;
			var asm_a = isMod_a ? ((ModuleDef)a).Assembly : null;
			var asm_b = isMod_b ? ((ModuleDef)b).Assembly : null;

			if ((options & SigComparerOptions.MscorlibIsNotSpecial) == 0 && asm_a is not null && asm_b is not null) {
				IList<ModuleDef> modules = asm_a.Modules;
				if (modules.Count != 0) {
					var m = modules[0];
					if (ReferenceEquals(a, m)) {
						modules = asm_b.Modules;
						if (modules.Count != 0 && ReferenceEquals(b, modules[0]))
							if (ILSupport.Extensions.X.IsCorLib2(asm_a, m) && ILSupport.Extensions.X.IsCorLib2(asm_b, modules[0])) {
								return true;
							}
					}
				}
			}
			if (!NameEquals(a.Name, b.Name)) {
				return false;
			}
			// Assemblies are compared only when both sides are definitions; otherwise matching
			// names are enough. For example, a ModuleRef named Foo.dll equals a ModuleDef named
			// foo.dll in any assembly.
			if (isMod_a && isMod_b)
				return AssemblyComparerX.Equals(asm_a, asm_b, options);
			return true;
		}

		/// <summary>
		/// Flags counterpart of the IModule overload above, with the shortcut on unless
		/// mscorlibIsNotSpecial is true.
		/// </summary>
		[SkipLocalsInit]
		public static bool Equals(IModule a, IModule b, AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags, bool mscorlibIsNotSpecial = false) {
			if (ReferenceEquals(a, b)) return true;
			if (a is null || b is null) return false;
			bool isMod_a = a is ModuleDef;
			bool isMod_b = b is ModuleDef;
			var asm_a = isMod_a ? ((ModuleDef)a).Assembly : null;
			var asm_b = isMod_b ? ((ModuleDef)b).Assembly : null;

			if (!mscorlibIsNotSpecial && asm_a is not null && asm_b is not null) {
				IList<ModuleDef> modules = asm_a.Modules;
				if (modules.Count != 0) {
					var m = modules[0];
					if (ReferenceEquals(a, m)) {
						modules = asm_b.Modules;
						if (modules.Count != 0 && ReferenceEquals(b, modules[0]))
							if (ILSupport.Extensions.X.IsCorLib2(asm_a, m) && ILSupport.Extensions.X.IsCorLib2(asm_b, modules[0])) {
								return true;
							}
					}
				}
			}
			if (!NameEquals(a.Name, b.Name)) {
				return false;
			}
			if (isMod_a && isMod_b)
				return AssemblyComparerX.Equals(asm_a, asm_b, flags, mscorlibIsNotSpecial);
			return true;
		}

		/// <summary>
		/// Hashes the name only, in step with Equals(ModuleRef, ModuleRef); null hashes to 0.
		/// </summary>
		[SkipLocalsInit]
		public static int GetHashCode(ModuleRef a) {
			if (a is null) return 0;
			return NameGetHashCode(a.Name);
		}

		/// <summary>
		/// The options are never read, so a given module hashes the same under any options.
		/// </summary>
		[SkipLocalsInit]
		public static int GetHashCode(IModule a, SigComparerOptions options = SigComparerOptions.CompareDeclaringTypes | SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.DontCompareReturnType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.MscorlibIsNotSpecial | SigComparerOptions.DontCheckTypeEquivalence) {
			if (a is null) return 0;
			// Only the name is hashed, as a ModuleRef equals a ModuleDef of its name whatever the
			// ModuleDef's assembly; core library main modules, which the shortcut lets match under
			// other names, all hash as "mscorlib".
			return IsCorLibMainModule(a) ? NameGetHashCode("mscorlib") : NameGetHashCode(a.Name);
		}

		[SkipLocalsInit]
		public static int GetHashCode(IModule a, AssemblyNameComparerFlags flags = AssemblyComparerX.DefaultComparerFlags) {
			if (a is null) return 0;
			// Same rule as the options overload; flags only narrow Equals, so they need not enter.
			return IsCorLibMainModule(a) ? NameGetHashCode("mscorlib") : NameGetHashCode(a.Name);
		}

		/// <summary>
		/// True for the first module of a core library assembly, the modules the core library
		/// shortcut in Equals matches.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsCorLibMainModule(IModule a) {
			// Anything that is not a ModuleDef yields null here and is never treated as a core
			// library main module.
			var asm = (a as ModuleDef)?.Assembly;
			// Count is tested before indexing, so an assembly with no modules gives false instead
			// of throwing.
			return asm is not null && asm.Modules.Count != 0 && ReferenceEquals(a, asm.Modules[0]) && ILSupport.Extensions.X.IsCorLib2(asm, (ModuleDef)a);
		}
	}
}
