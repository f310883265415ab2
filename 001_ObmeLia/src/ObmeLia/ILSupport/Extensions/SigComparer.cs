/*
 * Defines preset dnlib SigComparerOptions masks for comparing types, members and custom
 * attributes, one shared SigComparer built from the widest preset, and a conversion from the
 * options' assembly bits to AssemblyNameComparerFlags. Most presets come in two kinds: the plain
 * one checks the referenced assembly's version, public key token and locale, while the NoScope one
 * drops those three bits and sets DontCompareTypeScope instead. The conversion pairs with
 * AssemblyNameComparerFlagsX.ToSigComparerOptions.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using dnlib.DotNet;
using ObmeLia.Collections.Generic;

namespace ObmeLia.ILSupport.Extensions
{
    internal static class SigComparerX
    {
        #region All

        /// <summary>
        /// Shared comparer configured with All, built once when the class is first used.
        /// </summary>
        public static SigComparer All
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _All;
        }

        private static readonly SigComparer _All = new(SigComparerOptionsX.All);

        #endregion All
    }

    internal static class SigComparerOptionsX
    {
        /// <summary>
        /// Only the three assembly-identity bits; ToAssemblyNameComparerFlags turns this into Name,
        /// Version, PublicKeyToken and Culture.
        /// </summary>
        public const SigComparerOptions AssemblyAll =
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale; // 0xE0
    
        /// <summary>
        /// Scope-free counterpart of TypeExtra; unlike the other NoScope presets it does not add
        /// IgnoreMultiDimensionalArrayLowerBoundsAndSizes.
        /// </summary>
        public const SigComparerOptions TypeExtraNoScope =
            SigComparerOptions.DontCompareTypeScope |
            SigComparerOptions.TypeRefCanReferenceGlobalType; // 0x101
    
        /// <summary>
        /// AssemblyAll plus TypeRefCanReferenceGlobalType.
        /// </summary>
        public const SigComparerOptions TypeExtra =
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale; // 0x1E0
    
        /// <summary>
        /// TypeExtra plus DontCheckTypeEquivalence; TypeIgnoreExtra and TypeNoScope build on this
        /// set.
        /// </summary>
        public const SigComparerOptions Type =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale; // 0x801E0

        /// <summary>
        /// Same as Type plus the IgnoreMultiDimensionalArrayLowerBoundsAndSizes bit (0x800000).
        /// </summary>
        public const SigComparerOptions TypeIgnoreExtra =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale; // 0x8801E0
    
        /// <summary>
        /// Type with the three assembly bits swapped for DontCompareTypeScope, plus
        /// IgnoreMultiDimensionalArrayLowerBoundsAndSizes.
        /// </summary>
        public const SigComparerOptions TypeNoScope =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.DontCompareTypeScope; // 0x880101
    
        /// <summary>
        /// Type plus MscorlibIsNotSpecial, DontCompareReturnType and
        /// CompareMethodFieldDeclaringType, so the declaring type is compared but the return type
        /// is not.
        /// </summary>
        public const SigComparerOptions Method =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.MscorlibIsNotSpecial |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.CompareMethodFieldDeclaringType; // 0xA03E2

        /// <summary>
        /// Method with the assembly bits replaced by DontCompareTypeScope and
        /// IgnoreMultiDimensionalArrayLowerBoundsAndSizes added; the same swap turns Property,
        /// Event and Field into their NoScope forms.
        /// </summary>
        public const SigComparerOptions MethodNoScope =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.MscorlibIsNotSpecial |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareMethodFieldDeclaringType |
            SigComparerOptions.DontCompareTypeScope; // 0x8A0303
    
        /// <summary>
        /// Like Method without MscorlibIsNotSpecial, and with ComparePropertyDeclaringType in place
        /// of CompareMethodFieldDeclaringType.
        /// </summary>
        public const SigComparerOptions Property =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.ComparePropertyDeclaringType; // 0x803E4
    
        public const SigComparerOptions PropertyNoScope =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.ComparePropertyDeclaringType |
            SigComparerOptions.DontCompareTypeScope; // 0x880305
    
        /// <summary>
        /// Same as Property but with CompareEventDeclaringType as the declaring-type bit.
        /// </summary>
        public const SigComparerOptions Event =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.CompareEventDeclaringType; // 0x803E8
    
        public const SigComparerOptions EventNoScope =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareEventDeclaringType |
            SigComparerOptions.DontCompareTypeScope; // 0x880309
    
        /// <summary>
        /// Type plus IgnoreModifiers and CompareMethodFieldDeclaringType; unlike Method,
        /// DontCompareReturnType is not set.
        /// </summary>
        public const SigComparerOptions Field =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.IgnoreModifiers |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.CompareMethodFieldDeclaringType; // 0x901E2
    
        public const SigComparerOptions FieldNoScope =
            SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes |
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.IgnoreModifiers |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareMethodFieldDeclaringType |
            SigComparerOptions.DontCompareTypeScope; // 0x890103
    
        /// <summary>
        /// Method plus IgnoreModifiers.
        /// </summary>
        public const SigComparerOptions CustomAttribute =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.MscorlibIsNotSpecial |
            SigComparerOptions.IgnoreModifiers |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.CompareMethodFieldDeclaringType; // 0xB03E2
    
        /// <summary>
        /// The union of AssemblyAll, TypeExtra, Type, Method, Property, Event, Field and
        /// CustomAttribute, so it sets all three declaring-type bits and all assembly-identity
        /// bits, but neither DontCompareTypeScope nor
        /// IgnoreMultiDimensionalArrayLowerBoundsAndSizes.
        /// </summary>
        public const SigComparerOptions All =
            SigComparerOptions.DontCheckTypeEquivalence |
            SigComparerOptions.MscorlibIsNotSpecial |
            SigComparerOptions.IgnoreModifiers |
            SigComparerOptions.DontCompareReturnType |
            SigComparerOptions.TypeRefCanReferenceGlobalType |
            SigComparerOptions.CompareAssemblyPublicKeyToken |
            SigComparerOptions.CompareAssemblyVersion |
            SigComparerOptions.CompareAssemblyLocale |
            SigComparerOptions.CompareMethodFieldDeclaringType |
            SigComparerOptions.ComparePropertyDeclaringType |
            SigComparerOptions.CompareEventDeclaringType; // 0xB03EE

        /// <summary>
        /// Name is always set; each assembly bit present adds its flag, and ContentType is never
        /// produced. For example, AssemblyAll gives FullNameTokenFlags, and every NoScope preset,
        /// lacking assembly bits, gives Name alone.
        /// </summary>
        [SkipLocalsInit]
        public static AssemblyNameComparerFlags ToAssemblyNameComparerFlags(this SigComparerOptions value)
        {
            // CompareAssemblyVersion picks the starting value: Name with Version when set,
            // otherwise Name by itself.
            var flags = (value & SigComparerOptions.CompareAssemblyVersion) != 0
                ? AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version
                : AssemblyNameComparerFlags.Name;
            if ((value & SigComparerOptions.CompareAssemblyPublicKeyToken) != 0)
                flags |= AssemblyNameComparerFlags.PublicKeyToken;
            if ((value & SigComparerOptions.CompareAssemblyLocale) != 0)
                return flags | AssemblyNameComparerFlags.Culture;
            return flags;
        }
    }
}
