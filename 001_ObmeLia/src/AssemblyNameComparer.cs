/*
 * Orders and equates assembly identities by name, version, public key or token, culture and
 * content type. The inputs can be AssemblyDef, AssemblyRef, AssemblyNameInfo or any IAssembly.
 * Each comparer checks its fields in a fixed order and stops at the first difference. Two shared
 * rules handle the least obvious fields. In VersionEquals and VersionCompare, a null Version and a
 * Build or Revision of -1 both count as zero. For cultures, null, empty and "neutral" are one
 * neutral value that never equals, and sorts before, any named culture. Several Equals variants
 * also treat two assemblies that both pass IsCorLib2 as equal unless mscorlibIsNotSpecial is true;
 * the Compare variants have no such shortcut.
 */
using System;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.ILSupport;
using ObmeLia.ILSupport.Extensions;
using static ObmeLia.Comparison.Equality.Generic.AssemblyComparerX;

internal static partial class AssemblyNameComparer
{
    /// <summary>
    /// Orders by name, then version, then public key or token, then culture, then content type, and
    /// the first nonzero step decides. Unlike EqualsAll there is no corlib shortcut, so two corlib
    /// assemblies with different versions still compare as unequal here.
    /// </summary>
    public static int CompareAll(IAssembly a, IAssembly b)
    {
        // a != b is a reference test on the interface, so the same object or two nulls give 0 at
        // once; after it, a null a sorts before b and a null b sorts after a.
        if (a != b)
        {
            if (a is null) goto LT;
            if (b is null) goto GT;
            int nameCmp = NameEqualityComparer.CompareIgnoreCase(a.Name, b.Name);
            if (nameCmp == 0)
            {
                int versCmp = VersionCompare(a.Version, b.Version);
                if (versCmp == 0)
                {
                    int tokCmp = PublicKeyBase.TokenCompareTo(a.PublicKeyOrToken, b.PublicKeyOrToken);
                    if (tokCmp == 0)
                    {
                        int cultCmp = CultureCompare(a.Culture, b.Culture);
                        if (cultCmp == 0)
                        {
                            // Content types are compared as unsigned integers, so the order
                            // follows their raw numeric values.
                            uint ctAVal = (uint)a.ContentType, ctBVal = (uint)b.ContentType;
                            if (ctAVal == ctBVal)
                                return 0;
                            else if (ctAVal < ctBVal)
                                goto LT;
                            goto GT;
                        }
                        return cultCmp;
                    }
                    return tokCmp;
                }
                return versCmp;
            }
            return nameCmp;
        }
        return 0;
    LT:
        return -1;
    GT:
        return 1;
    }
    /// <summary>
    /// Equality over name, version, culture, public key or token and content type, in that order,
    /// reading each field of a and b only after the previous one matched. The same reference or two
    /// nulls give true; exactly one null gives false.
    /// </summary>
    public static bool EqualsAll(IAssembly a, IAssembly b, bool mscorlibIsNotSpecial = false)
    {
        if (a != b)
        {
            if (a is null || b is null)
                goto ret_false;
            // Runs before any field is read, so with the default false two assemblies that both
            // pass IsCorLib2 are equal whatever their names, versions or keys.
            if (mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2()))
                return true;

            UTF8String name_a, name_b, culture_a, culture_b;
            Version vers_a, vers_b;
            PublicKeyBase tok_a, tok_b;
            AssemblyAttributes attrs_a, attrs_b;

            // The concrete type is recorded once (1 for AssemblyRef, 2 for AssemblyNameInfo, 0
            // otherwise) so each later field read is a direct cast instead of a repeated type
            // test. Anything in the 0 branch is cast to AssemblyDef, so only these three kinds are
            // expected.
            byte kindA, kindB;

            if (a is AssemblyRef)
                kindA = 1;
            else if (a is AssemblyNameInfo)
                kindA = 2;
            else
                kindA = 0;
            if (b is AssemblyRef)
                kindB = 1;
            else if (b is AssemblyNameInfo)
                kindB = 2;
            else
                kindB = 0;

            switch (kindA)
            {
                case (0):
                    name_a = ((AssemblyDef)a).Name;
                    break;
                case (1):
                    name_a = ((AssemblyRef)a).Name;
                    break;
                default:
                    name_a = ((AssemblyNameInfo)a).Name;
                    break;
            }
            switch (kindB)
            {
                case (0):
                    name_b = ((AssemblyDef)b).Name;
                    break;
                case (1):
                    name_b = ((AssemblyRef)b).Name;
                    break;
                default:
                    name_b = ((AssemblyNameInfo)b).Name;
                    break;
            }
            // Any mismatch in this nested chain leaves the if blocks without returning and ends at
            // ret_false.
            if (NameEqualityComparer.EqualsIgnoreCase(name_a, name_b))
            {
                switch (kindA)
                {
                    case (0):
                        vers_a = ((AssemblyDef)a).Version;
                        break;
                    case (1):
                        vers_a = ((AssemblyRef)a).Version;
                        break;
                    default:
                        vers_a = ((AssemblyNameInfo)a).Version;
                        break;
                }
                switch (kindB)
                {
                    case (0):
                        vers_b = ((AssemblyDef)b).Version;
                        break;
                    case (1):
                        vers_b = ((AssemblyRef)b).Version;
                        break;
                    default:
                        vers_b = ((AssemblyNameInfo)b).Version;
                        break;
                }
                if (VersionEquals(vers_a, vers_b))
                {
                    switch (kindA)
                    {
                        case (0):
                            culture_a = ((AssemblyDef)a).Culture;
                            break;
                        case (1):
                            culture_a = ((AssemblyRef)a).Culture;
                            break;
                        default:
                            culture_a = ((AssemblyNameInfo)a).Culture;
                            break;
                    }
                    switch (kindB)
                    {
                        case (0):
                            culture_b = ((AssemblyDef)b).Culture;
                            break;
                        case (1):
                            culture_b = ((AssemblyRef)b).Culture;
                            break;
                        default:
                            culture_b = ((AssemblyNameInfo)b).Culture;
                            break;
                    }
                    if (CultureEquals(culture_a, culture_b))
                    {
                        switch (kindA)
                        {
                            case (0):
                                tok_a = ((AssemblyDef)a).PublicKeyOrToken;
                                break;
                            case (1):
                                tok_a = ((AssemblyRef)a).PublicKeyOrToken;
                                break;
                            default:
                                tok_a = ((AssemblyNameInfo)a).PublicKeyOrToken;
                                break;
                        }
                        switch (kindB)
                        {
                            case (0):
                                tok_b = ((AssemblyDef)b).PublicKeyOrToken;
                                break;
                            case (1):
                                tok_b = ((AssemblyRef)b).PublicKeyOrToken;
                                break;
                            default:
                                tok_b = ((AssemblyNameInfo)b).PublicKeyOrToken;
                                break;
                        }
                        if (PublicKeyBase.TokenEquals(tok_a, tok_b))
                        {
                            switch (kindA)
                            {
                                case (0):
                                    attrs_a = ((AssemblyDef)a).Attributes;
                                    break;
                                case (1):
                                    attrs_a = ((AssemblyRef)a).Attributes;
                                    break;
                                default:
                                    attrs_a = ((AssemblyNameInfo)a).Attributes;
                                    break;
                            }
                            switch (kindB)
                            {
                                case (0):
                                    attrs_b = ((AssemblyDef)b).Attributes;
                                    break;
                                case (1):
                                    attrs_b = ((AssemblyRef)b).Attributes;
                                    break;
                                default:
                                    attrs_b = ((AssemblyNameInfo)b).Attributes;
                                    break;
                            }
                            // XOR keeps only the bits that differ, and the mask keeps only the
                            // content-type bits among those, so differing attribute bits outside
                            // the content type are ignored.
                            return (((attrs_a ^ attrs_b) & AssemblyAttributes.ContentType_Mask) == 0);
                        }
                    }
                }
            }
        }
        else
            return true;
    ret_false:
        return false;
    }
    /// <summary>
    /// Same rule as the IAssembly overload, reading the properties of the known type directly
    /// instead of dispatching on its kind.
    /// </summary>
    public static bool EqualsAll(AssemblyDef a, AssemblyDef b, bool mscorlibIsNotSpecial = false) =>
        a == b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyRef a, AssemblyRef b, bool mscorlibIsNotSpecial = false) =>
        a == b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyNameInfo a, AssemblyNameInfo b, bool mscorlibIsNotSpecial = false) =>
        a == b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    /// <summary>
    /// The cast to object makes the first test a plain reference comparison between the two
    /// differently typed arguments; the same cast is used in each mixed-type overload below.
    /// </summary>
    public static bool EqualsAll(AssemblyDef a, AssemblyRef b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyRef a, AssemblyDef b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyNameInfo a, AssemblyDef b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyNameInfo a, AssemblyRef b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyDef a, AssemblyNameInfo b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    public static bool EqualsAll(AssemblyRef a, AssemblyNameInfo b, bool mscorlibIsNotSpecial = false) =>
        a == (object)b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture) && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0)));
    /// <summary>
    /// Same order as CompareAll without the content-type step, so assemblies that differ only in
    /// content type compare as 0.
    /// </summary>
    public static int CompareIgnoreContentType(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            int nameCmp = NameEqualityComparer.CompareIgnoreCase(a.Name, b.Name);
            if (nameCmp == 0)
            {
                int versCmp = VersionCompare(a.Version, b.Version);
                if (versCmp == 0)
                {
                    int tokCmp = PublicKeyBase.TokenCompareTo(a.PublicKeyOrToken, b.PublicKeyOrToken);
                    if (tokCmp == 0)
                    {
                        return CultureCompare(a.Culture, b.Culture);
                    }
                    return tokCmp;
                }
                return versCmp;
            }
            return nameCmp;
        }
        return 0;
    }
    /// <summary>
    /// EqualsAll without the content-type test; the corlib shortcut is kept.
    /// </summary>
    public static bool EqualsIgnoreContentType(IAssembly a, IAssembly b, bool mscorlibIsNotSpecial = false) =>
        a == b || (a != null && b != null && ((mscorlibIsNotSpecial == false && (a.IsCorLib2() && b.IsCorLib2())) || (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && VersionEquals(a.Version, b.Version) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) && CultureEquals(a.Culture, b.Culture))));
    /// <summary>
    /// Orders by case-insensitive name and then by public key or token only; version, culture and
    /// content type never affect the result.
    /// </summary>
    public static int CompareNameAndPublicKeyTokenOnly(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            int nameCmp = NameEqualityComparer.CompareIgnoreCase(a.Name, b.Name);
            if (nameCmp != 0)
                return nameCmp;
            return PublicKeyBase.TokenCompareTo(a.PublicKeyOrToken, b.PublicKeyOrToken);
        }
        return 0;
    }
    public static bool EqualsNameAndPublicKeyTokenOnly(IAssembly a, IAssembly b) =>
        a == b || (a != null && b != null && (NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name) && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken)));
    /// <summary>
    /// Each set flag adds one key, always in the order Name, Version, PublicKeyToken, Culture,
    /// ContentType, and the first nonzero key wins. With no flags set, any two non-null assemblies
    /// compare as 0, yet a null still sorts first.
    /// </summary>
    public static int Compare(IAssembly a, IAssembly b, AssemblyNameComparerFlags flags)
    {
        if (a != b)
        {
            if (a is null)
                goto LT;
            if (b is null)
                goto GT;
            if ((flags & AssemblyNameComparerFlags.Name) != 0)
            {
                int nameCmp = NameEqualityComparer.CompareIgnoreCase(a.Name, b.Name);
                if (nameCmp != 0)
                    return nameCmp;
            }
            if ((flags & AssemblyNameComparerFlags.Version) != 0)
            {
                int versCmp = VersionCompare(a.Version, b.Version);
                if (versCmp != 0)
                    return versCmp;
            }
            if ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0)
            {
                int tokCmp = PublicKeyBase.TokenCompareTo(a.PublicKeyOrToken, b.PublicKeyOrToken);
                if (tokCmp != 0)
                    return tokCmp;
            }
            if ((flags & AssemblyNameComparerFlags.Culture) != 0)
            {
                int cultCmp = CultureCompare(a.Culture, b.Culture);
                if (cultCmp != 0)
                    return cultCmp;
            }
            // ContentType is the last key, so its result is returned directly instead of falling
            // through.
            if ((flags & AssemblyNameComparerFlags.ContentType) != 0)
            {
                uint ctAVal = (uint)a.ContentType, ctBVal = (uint)b.ContentType;
                if (ctAVal == ctBVal)
                    return 0;
                else if (ctAVal < ctBVal)
                    goto LT;
                goto GT;
            }
            return 0;
        LT:
            return -1;
        GT:
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Flag-driven counterpart of Compare: a set flag whose field differs makes the result false,
    /// and with no flags any two non-null assemblies are equal. There is no corlib shortcut here,
    /// unlike the overload for AssemblyDef and AssemblyRef.
    /// </summary>
    public static bool Equals(IAssembly a, IAssembly b, AssemblyNameComparerFlags flags)
    {
        if (a != b)
        {
            if (a is null || b is null || ((flags & AssemblyNameComparerFlags.Name) != 0 && !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name)) || ((flags & AssemblyNameComparerFlags.Version) != 0 && !VersionEquals(a.Version, b.Version)) || ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 && !PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken)) || ((flags & AssemblyNameComparerFlags.Culture) != 0 && !CultureEquals(a.Culture, b.Culture)))
                return false;
            // Tests Attributes through the content-type mask, the same XOR test EqualsAll uses.
            if ((flags & AssemblyNameComparerFlags.ContentType) != 0)
                return ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0;
        }
        return true;
    }
    /// <summary>
    /// Same test as the IAssembly overload, preceded by the corlib shortcut that
    /// mscorlibIsNotSpecial turns off. The flags are checked in one short-circuit chain, so no
    /// later field is read after a mismatch.
    /// </summary>
    public static bool Equals(AssemblyDef a, AssemblyRef b, AssemblyNameComparerFlags flags, bool mscorlibIsNotSpecial = false)
    {
        if ((object)a != b)
        {
            if (a is null || b is null)
                return false;
            if (mscorlibIsNotSpecial is false && a.IsCorLib2() && b.IsCorLib2())
                return true;
            if (((flags & AssemblyNameComparerFlags.Name) != 0 && !NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name))
                          || ((flags & AssemblyNameComparerFlags.Version) != 0 && !VersionEquals(a.Version, b.Version))
                          || ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 && !PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken))
                          || ((flags & AssemblyNameComparerFlags.Culture) != 0 && !CultureEquals(a.Culture, b.Culture))
                          || ((flags & AssemblyNameComparerFlags.ContentType) != 0 && ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) != 0))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Single-field comparer: the same reference or two nulls give 0, a null sorts first, and
    /// otherwise the case-insensitive name order decides. The pairs below for public keys, versions
    /// and cultures follow the same null rules around their own helper.
    /// </summary>
    public static int CompareNames(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            return NameEqualityComparer.CompareIgnoreCase(a.Name, b.Name);
        }
        return 0;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool EqualsNames(IAssembly a, IAssembly b) =>
        a == b || (a != null && b != null && NameEqualityComparer.EqualsIgnoreCase(a.Name, b.Name));
    public static int ComparePublicKeys(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            return PublicKeyBase.TokenCompareTo(a.PublicKeyOrToken, b.PublicKeyOrToken);
        }
        return 0;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool EqualsPublicKeys(IAssembly a, IAssembly b) =>
        a == b || (a != null && b != null && PublicKeyBase.TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken));
    public static int CompareVersions(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            return VersionCompare(a.Version, b.Version);
        }
        return 0;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool EqualsVersions(IAssembly a, IAssembly b) =>
        a == b || (a != null && b != null && VersionEquals(a.Version, b.Version));
    public static int CompareCultures(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            return CultureCompare(a.Culture, b.Culture);
        }
        return 0;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool EqualsCultures(IAssembly a, IAssembly b) =>
        a == b || (a != null && b != null && CultureEquals(a.Culture, b.Culture));
    /// <summary>
    /// Nulls are handled as in the other comparers; the two content types are then ordered with the
    /// enum's own operators.
    /// </summary>
    public static int CompareContentTypes(IAssembly a, IAssembly b)
    {
        if (a != b)
        {
            if (a is null)
                goto LT;
            if (b is null)
                goto GT;
            AssemblyAttributes ctA = a.ContentType, ctB = b.ContentType;
            if (ctA == ctB)
                return 0;
            else if (ctA < ctB)
                goto LT;
            goto GT;
        }
        return 0;
    LT:
        return -1;
    GT:
        return 1;
    }
    /// <summary>
    /// Treats null, empty data, an empty string and a seven-character string recognized as
    /// "neutral" as the neutral culture. The two literal spellings are tested first, and other
    /// seven-character strings are passed to EqualsNeutralCompareChars. Two neutral values are
    /// equal, and a neutral value never equals a named culture. Two named cultures compare
    /// ordinally ignoring case, so "en-US" equals "EN-us" and null equals "neutral".
    /// </summary>
    public static bool CultureEquals(UTF8String a, UTF8String b)
    {
        // aStr starts as null only for definite assignment. It is read below only when aIsNeutral
        // is false, which means the condition that assigns it has run.
        string aStr = null, bStr;
        bool aIsNeutral = true;
        if (a == b)
            return true;
        // aIsNeutral becomes false only when a holds a non-empty string that is not recognized as
        // neutral. The Length != 7 test skips the neutral checks for strings too short or long to
        // spell it.
        if (a is not null && a.Data is not null && a.Data.Length > 0 && (aStr = a.String) is not null && aStr.Length > 0 && (aStr.Length != 7 || (!("neutral" == aStr) && !("NEUTRAL" == aStr) && !EqualsNeutralCompareChars(aStr))))
            aIsNeutral = false;
        // b is named here, so the result is true only if a is named and matches. If b is neutral,
        // control falls to the last line, which is true only when a is neutral as well.
        if (b is not null && b.Data is not null && b.Data.Length > 0 && (bStr = b.String) is not null && bStr.Length > 0 && (bStr.Length != 7 || (!("neutral" == bStr) && !("NEUTRAL" == bStr) && !EqualsNeutralCompareChars(bStr))))
            return (!aIsNeutral && StringComparer.OrdinalIgnoreCase.Equals(aStr, bStr));
        return aIsNeutral;
    }
    /// <summary>
    /// Uses the same neutral test as CultureEquals and orders a neutral culture before any named
    /// one. For example, null vs "fr" gives -1 and "fr" vs "neutral" gives 1. Two neutral values
    /// give 0, and two named ones use ordinal ignore-case order.
    /// </summary>
    public static int CultureCompare(UTF8String a, UTF8String b)
    {
        string aStr = null, bStr;
        bool aIsSpecific = false;
        if (a == b)
            return 0;
        if (a is not null && a.Data is not null && a.Data.Length > 0 && (aStr = a.String) is not null && aStr.Length > 0 && (aStr.Length != 7 || (!("neutral" == aStr) && !("NEUTRAL" == aStr) && !EqualsNeutralCompareChars(aStr))))
            aIsSpecific = true;
        if (b is not null && b.Data is not null && b.Data.Length > 0 && (bStr = b.String) is not null && bStr.Length > 0 && (bStr.Length != 7 || (!("neutral" == bStr) && !("NEUTRAL" == bStr) && !EqualsNeutralCompareChars(bStr))))
        {
            if (!aIsSpecific)
                return -1;
            return StringComparer.OrdinalIgnoreCase.Compare(aStr, bStr);
        }
        return (aIsSpecific ? 1 : 0);
    }
    /// <summary>
    /// Returns the culture string, or string.Empty when the value is null or its string fails the
    /// same named-culture test CultureEquals uses.
    /// </summary>
    public static string GetCulture(UTF8String value)
    {
        var cult = value?.String;
        return (cult is not null && cult.Length > 0 && (cult.Length != 7 || (!("neutral" == cult) && !("NEUTRAL" == cult) && !EqualsNeutralCompareChars(cult)))) ? cult : string.Empty;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsVersionZero(Version value) =>
        value is null || (value.Major | value.Minor | (value.Build + 1 & ~1) | (value.Revision + 1 & ~1)) == 0;
    /// <summary>
    /// Checks if version <paramref name="a"/> is greater than <paramref name="b"/>. -1 is the same as 0.
    /// </summary>
    public static bool VersionGreaterThan(Version a, Version b)
    {
        // Version's == compares values, so equal versions and two nulls are never greater.
        if (a == b)
            return false;
        int ax, bx;
        // A null a stands for zero: the first non-zero component of b decides, and a is greater
        // only if that component is negative.
        if (a is null)
        {
            ax = b.Major;
            if (ax == 0)
            {
                ax = b.Minor;
                if (ax == 0)
                {
                    ax = b.Build;
                    if ((ax + 1 >> 1) == 0)
                        ax = b.Revision + 1 >> 1;
                }
            }
            return ax < 0;
        }
        if (b is null)
        {
            ax = a.Major;
            if (ax == 0)
            {
                ax = a.Minor;
                if (ax == 0)
                {
                    ax = a.Build;
                    if ((ax + 1 >> 1) == 0)
                        ax = a.Revision;
                }
            }
            return ax > 0;
        }
        if (a.Major != b.Major)
            return a.Major > b.Major;
        if (a.Minor != b.Minor)
            return a.Minor > b.Minor;
        ax = a.Build;
        bx = b.Build;
        if (ax == -1)
            ax = 0;
        if (bx == -1)
            bx = 0;
        if (ax != bx)
            return ax > bx;
        ax = a.Revision;
        bx = b.Revision;
        if (ax == -1)
            ax = 0;
        if (bx == -1)
            bx = 0;
        return ax > bx;
    }
    /// <summary>
    /// Same ordering as VersionGreaterThan but with a three-way result of -1, 0 or 1. Version's own
    /// != lets two value-identical versions or two nulls skip straight to 0.
    /// </summary>
    public static short VersionCompare(Version a, Version b)
    {
        int ax, bx;
        if (a != b)
        {
            if (a is null)
            {
                ax = b.Major;
                if (ax == 0)
                {
                    ax = b.Minor;
                    if (ax == 0)
                    {
                        ax = b.Build;
                        if ((ax + 1 >> 1) == 0)
                        {
                            ax = b.Revision;
                            if ((ax + 1 >> 1) == 0)
                                goto ret_0;
                        }
                    }
                }
                if (ax >= 0)
                    goto ret_m1;
                goto ret_1;
            }
            // Mirror of the null-a case with the signs swapped, so a non-zero a sorts after null.
            if (b is null)
            {
                ax = a.Major;
                if (ax == 0)
                {
                    ax = a.Minor;
                    if (ax == 0)
                    {
                        ax = a.Build;
                        if ((ax + 1 >> 1) == 0)
                        {
                            ax = a.Revision;
                            if ((ax + 1 >> 1) == 0)
                                goto ret_0;
                        }
                    }
                }
                if (ax >= 0)
                    goto ret_1;
                goto ret_m1;
            }
            ax = a.Major;
            bx = b.Major;
            if (ax != bx)
                goto diff;
            ax = a.Minor;
            bx = b.Minor;
            if (ax != bx)
                goto diff;
            // For example, 1.2 and 1.2.0 differ under Version's own != because Build is -1 versus
            // 0. Both normalize to 0 here, so the two versions compare equal.
            ax = a.Build;
            if (ax == -1)
                ax = 0;
            bx = b.Build;
            if (bx == -1)
                bx = 0;
            if (ax != bx)
                goto diff;
            ax = a.Revision;
            if (ax == -1)
                ax = 0;
            bx = b.Revision;
            if (bx == -1)
                bx = 0;
            if (ax != bx)
                goto diff;
        }
    ret_0:
        return 0;
    // Reached only when ax != bx, so ax >= bx means a is greater; 1.2.3 vs 1.2.4 stops at Build
    // and gives -1.
    diff:
        if (ax >= bx)
            goto ret_1;
    ret_m1:
        return -1;
    ret_1:
        return 1;
    }
    public static bool VersionEquals(Version a, Version b)
    {
        int ax, bx;
        if (a == b)
            goto ret_true;
        if (a is null)
            a = b;
        else if (b is not null)
            goto both_not_null;
        // (x + 1) >> 1 is 0 for both -1 and 0, which is the same missing-equals-zero rule the
        // other version helpers use.
        if ((a.Major | a.Minor | (a.Build + 1 >> 1) | (a.Revision + 1 >> 1)) == 0)
            goto ret_true;
        goto ret_false;
    both_not_null:
        if (a.Major == b.Major && a.Minor == b.Minor)
        {
            ax = a.Build;
            if (ax == -1)
                ax = 0;
            bx = b.Build;
            if (bx == -1)
                bx = 0;
            if (ax == bx)
            {
                ax = a.Revision;
                if (ax == -1)
                    ax = 0;
                bx = b.Revision;
                if (bx == -1)
                    bx = 0;
                return ax == bx;
            }
        }
    ret_false:
        return false;
    ret_true:;
        return true;
    }
    /// <summary>
    /// Orders content types as unsigned integers and returns -1, 0 or 1, matching the content-type
    /// step of CompareAll and Compare.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ContentTypeCompare(AssemblyAttributes a, AssemblyAttributes b) => (a == b) ? 0 : (((uint)a < (uint)b) ? -1 : 1);
}
