using System;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport.Extensions;

namespace ObmeLia.ILSupport {
    /// <summary>
    /// Compares a name used in PE images, eg. a type name or a method name
    /// </summary>
    internal static class NameEqualityComparer {
        /// <summary>
        /// Compare two names (case sensitive)
        /// </summary>
        /// <param name="a">A name</param>
        /// <param name="b">Another name</param>
        /// <returns>See above</returns>
        public static bool Equals(UTF8String a, UTF8String b) {
            // An empty name and a null name are treated as equal, because zero-length data is
            // turned into null before comparing.
            if (a == b) return true;
            var aData = a is null ? null : a.Data;
            if (aData?.Length == 0) aData = null;
            var bData = b is null ? null : b.Data;
            if (bData?.Length == 0) bData = null;
            return Extensions.X.BlobEquals(aData, bData);
        }

        /// <summary>
        /// Compare two names (case sensitive)
        /// </summary>
        /// <param name="a">A name</param>
        /// <param name="b">Another name</param>
        /// <returns>< 0 if <paramref name="a"/> is less than <paramref name="b"/>, 0 if
        /// <paramref name="a"/> is the same as <paramref name="b"/>, and the result is
        /// > 0 if <paramref name="a"/> is greater than <paramref name="b"/>.</returns>
        public static int Compare(UTF8String a, UTF8String b) {
            if (a == b) return 0;
            var aData = a is null ? null : a.Data;
            if (aData?.Length == 0) aData = null;
            var bData = b is null ? null : b.Data;
            if (bData?.Length == 0) bData = null;
            // A null or empty name sorts before any non-empty name. Two null or empty names
            // compare as 0.
            return aData is null ? bData is null ? 0 : -1 : bData is null ? 1 : Extensions.X.BlobCompare(aData, bData);
        }

        /// <summary>
        /// Compare two names (case insensitive)
        /// </summary>
        /// <param name="a">A name</param>
        /// <param name="b">Another name</param>
        /// <returns>See above</returns>
        public static bool EqualsIgnoreCase(UTF8String a, UTF8String b) {
            if (a == b) return true;
            var aData = a is null ? null : a.Data;
            bool isNull;
            // Only a has its string read here. A null or empty a is then equal only to a null or
            // empty b.
            string s = ((isNull = (aData is null || aData.Length == 0)) ? null : a.String);
            var bData = b is null ? null : b.Data;
            if (bData?.Length == 0) bData = null;
            // An ordinal case-insensitive match, so culture rules never apply. For example "Foo"
            // and "FOO" are equal, but empty and null are also equal.
            return isNull ? bData is null :
                    // Check ordinal case insensitive
                    bData != null && StringComparer.OrdinalIgnoreCase.Equals(b.String, s);
        }

        /// <summary>
        /// Compare two names (case insensitive)
        /// </summary>
        /// <param name="a">A name</param>
        /// <param name="b">Another name</param>
        /// <returns>< 0 if <paramref name="a"/> is less than <paramref name="b"/>, 0 if
        /// <paramref name="a"/> is the same as <paramref name="b"/>, and the result is
        /// > 0 if <paramref name="a"/> is greater than <paramref name="b"/>.</returns>
        public static int CompareIgnoreCase(UTF8String a, UTF8String b) {
            if (a == b) return 0;
            var aData = a is null ? null : a.Data;
            bool isNull;
            string s = ((isNull = (aData is null || aData.Length == 0)) ? null : a.String);
            var bData = b is null ? null : b.Data;
            if (bData?.Length == 0) bData = null;
            // Same null ordering as Compare. Non-empty names are ordered ordinally without regard
            // to case.
            return isNull ? bData is null ? 0 : -1 :
                    bData is null ? 1 :
                    // Check ordinal case insensitive
                    StringComparer.OrdinalIgnoreCase.Compare(s, b.String);
        }
    }

    /// <summary>
    /// Compares <see cref="ModuleDef"/> <see cref="ModuleRef"/> and <see cref="IModule"/>s
    /// </summary>
    internal static class ModuleEqualityComparer {
        /// <summary>
        /// Compares every field: the module name and each part of the assembly identity (name,
        /// version, public key token, culture and content type), with no core library shortcut.
        /// </summary>
        public static readonly IEqualityComparer<ModuleDef> CompareAll = new FunctorEqualityComparer<ModuleDef>(
            (a, b) => ModuleEqualityComparerX.Equals(a, b, AssemblyNameComparerFlags.All, true),
            a => ModuleEqualityComparerX.GetHashCode(a, AssemblyNameComparerFlags.All));

        /// <summary>
        /// Compares two <see cref="ModuleDef"/>s
        /// </summary>
        /// <param name="a">First module</param>
        /// <param name="b">Second module</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(ModuleDef a, ModuleDef b, bool mscorlibIsNotSpecial = false) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            var aa = a.Assembly;
            var ba = b.Assembly;
            // Two corlib manifest modules are equal whatever their names or assembly identities
            // are. This applies only when each module is the first module of its assembly.
            if (!mscorlibIsNotSpecial && !(aa is null || ba is null) &&
                    // MSCORLIB can be treated as special
                    aa.Modules.Count > 0 && a == aa.Modules[0] &&
                    ba.Modules.Count > 0 && b == ba.Modules[0] &&
                    aa.IsCorLib2(aa.Modules[0]) && ba.IsCorLib2(ba.Modules[0])) return true;

            // Module names are compared without case, and then the owning assemblies must also
            // match. A module without an assembly matches only another module without one.
            return !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) ? false : AssemblyEqualityComparer.Equals(aa, ba);
        }

        /// <summary>
        /// Compares two <see cref="ModuleRef"/>s (ignores the assembly)
        /// </summary>
        /// <param name="a">First module</param>
        /// <param name="b">Second module</param>
        /// <returns>See above</returns>
        public static bool Equals(ModuleRef a, ModuleRef b) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            // Only the name is compared. A ModuleRef carries no assembly here, so two refs with
            // the same name in different assemblies are equal.
            return NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name);
        }

        /// <summary>
        /// Compares two modules (ignores the assembly)
        /// </summary>
        /// <param name="a">A <see cref="ModuleRef"/></param>
        /// <param name="b">A <see cref="ModuleDef"/></param>
        /// <returns>See above</returns>
        public static bool EqualsIgnoreAssembly(ModuleRef a, ModuleDef b) {
            // The cast to object makes this a reference check across the two unrelated types.
            if ((object)a == b) return true;
            if (a is null || b is null) return false;

            return NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name);
        }

        /// <summary>
        /// Compares two modules
        /// </summary>
        /// <param name="a">First module</param>
        /// <param name="b">Second module</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(IModule a, IModule b, bool mscorlibIsNotSpecial = false) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            AssemblyDef aa = a is ModuleDef ? ((ModuleDef)a).Assembly : null, ba = b is ModuleDef ? ((ModuleDef)b).Assembly : null;
            // The corlib shortcut needs both sides to be a ModuleDef, since a ModuleRef has no
            // assembly. Both modules must also be the first module of their assembly.
            if (!mscorlibIsNotSpecial && !(aa is null || ba is null) &&
                    // MSCORLIB can be treated as special
                    aa.Modules.Count > 0 && a == aa.Modules[0] &&
                    ba.Modules.Count > 0 && b == ba.Modules[0] &&
                    // Only if both modules are a ModuleDef
                    a is ModuleDef &&
                    b is ModuleDef &&
                    aa.IsCorLib2(aa.Modules[0]) && ba.IsCorLib2(ba.Modules[0])) return true;

            // When either side is not a ModuleDef, equal names are enough. Assemblies are compared
            // only when both are ModuleDefs.
            return !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) ? false : !(a is ModuleDef && b is ModuleDef) || AssemblyEqualityComparer.Equals(aa, ba);
        }
    }

    /// <summary>
    /// Compares <see cref="AssemblyDef"/>s and <see cref="AssemblyRef"/>s
    /// </summary>
    internal static class AssemblyEqualityComparer {
        /// <summary>
        /// Compares two assemblies
        /// </summary>
        /// <param name="a">First assembly</param>
        /// <param name="b">Second assembly</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(IAssembly a, IAssembly b, bool mscorlibIsNotSpecial = false) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            // MSCORLIB can be treated as special
            if (!mscorlibIsNotSpecial && a.IsCorLib2() && b.IsCorLib2()) return true;

            // Name is compared without case, then public key or token, then version, then culture.
            // The first mismatch returns false.
            return !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) ||
                    !PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) ? false :
                    !AssemblyNameComparer.VersionEquals(a.Version, b.Version) ? false : AssemblyNameComparer.CultureEquals(a.Culture, b.Culture);
        }

        /// <summary>
        /// Compares two <see cref="AssemblyDef"/>s
        /// </summary>
        /// <param name="a">First assembly</param>
        /// <param name="b">Second assembly</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(AssemblyDef a, AssemblyDef b, bool mscorlibIsNotSpecial = false) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            // MSCORLIB can be treated as special
            if (!mscorlibIsNotSpecial && a.IsCorLib2() && b.IsCorLib2()) return true;

            return !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) ||
                    !PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) ? false :
                    !AssemblyNameComparer.VersionEquals(a.Version, b.Version) ? false : AssemblyNameComparer.CultureEquals(a.Culture, b.Culture);
        }

        /// <summary>
        /// Compares two <see cref="AssemblyDef"/>s
        /// </summary>
        /// <param name="a">First assembly</param>
        /// <param name="b">Second assembly</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(AssemblyDef a, AssemblyRef b, bool mscorlibIsNotSpecial = false) {
            // The cast to object gives a reference check between a definition and a reference.
            if ((object)a == b) return true;
            if (a is null || b is null) return false;

            // MSCORLIB can be treated as special
            if (!mscorlibIsNotSpecial && a.IsCorLib2() && b.IsCorLib2()) return true;

            return !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) ||
                    !PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) ? false :
                    !AssemblyNameComparer.VersionEquals(a.Version, b.Version) ? false : AssemblyNameComparer.CultureEquals(a.Culture, b.Culture);
        }

        /// <summary>
        /// Compares two assemblies
        /// </summary>
        /// <param name="a">First assembly</param>
        /// <param name="b">Second assembly</param>
        /// <param name="flags">Comparison flags</param>
        /// <param name="mscorlibIsNotSpecial">mscorlib is not special</param>
        /// <returns>See above</returns>
        public static bool Equals(IAssembly a, IAssembly b, AssemblyNameComparerFlags flags, bool mscorlibIsNotSpecial = false) {
            if (a == b) return true;
            if (a is null || b is null) return false;

            // MSCORLIB can be treated as special
            if (!mscorlibIsNotSpecial && a.IsCorLib2() && b.IsCorLib2()) return true;

            // Any identity part left out of flags is skipped. The name is always compared, without
            // case.
            return NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) &&
                    // Should we compare token?
                    (((flags & AssemblyNameComparerFlags.PublicKeyToken) == 0) || PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken)) &&
                    // Should we compare versions?
                    (((flags & AssemblyNameComparerFlags.Version) == 0) || AssemblyNameComparer.VersionEquals(a.Version, b.Version)) &&
                    // Should we compare cultures?
                    (((flags & AssemblyNameComparerFlags.Culture) == 0) || AssemblyNameComparer.CultureEquals(a.Culture, b.Culture));
        }
    }
}
