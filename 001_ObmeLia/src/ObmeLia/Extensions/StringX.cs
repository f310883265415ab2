/*
 * Supplies ordinal and culture-aware helpers for strings and raw char buffers: comparisons,
 * equality checks, prefix and suffix tests, trimming, removal and case mapping. The pointer
 * routines compare two or four chars per memory read and handle an odd char on its own. The string
 * overloads first check nulls and ranges through the Throw helpers, then call
 * string.CompareOrdinal, span methods or the Ordinal routines on references to the strings' first
 * chars. Several public string methods first consult a RuntimeInformationX switch and, when it is
 * set, pass the call to the matching framework string method. The culture-aware case-insensitive
 * pointer overloads all pass through CharEqualsIgnoreCaseUnchecked with a TextInfo taken from a
 * culture, a format provider, or the current culture.
 */
global using System;
global using System.Buffers;
global using System.Collections;
global using System.Collections.Concurrent;
global using System.Collections.Generic;
global using System.Diagnostics;
global using System.Diagnostics.CodeAnalysis;
global using System.Globalization;
global using System.IO;
global using System.Linq;
global using System.Reflection;
global using System.Runtime;
global using System.Runtime.CompilerServices;
global using System.Runtime.InteropServices;
global using System.Runtime.InteropServices.ComTypes;
global using System.Runtime.Versioning;
global using System.Text;
global using System.Text.RegularExpressions;
global using System.Threading;
global using System.Threading.Tasks;
using System.Runtime.Intrinsics;
using ObmeLia.Globalization;
using ObmeLia.Runtime.InteropServices;
using Unsafe = ObmeLia.Memory.Unsafe;
namespace ObmeLia.Extensions;


public static partial class StringX
{
    /// <summary>
    /// Cache for IsAsciiCasingSameAsInvariant: 0 means not yet computed, 1 means the check failed
    /// and 2 means it passed.
    /// </summary>
    private static byte _IsAsciiCasingSameAsInvariant;

    private static readonly char maxInvariantChar = (GlobalizationModeSettings.Invariant ? '\uFFFF' : '\u007f');

    /// <summary>
    /// Ordinal comparison of two char buffers over the shorter length. It returns the difference of
    /// the first unequal chars, or the length difference when one buffer is a prefix of the other.
    /// Example: "abc" against "abd" gives num 3; the pair loop matches "ab" and leaves num 1, and
    /// the last char gives 'c' - 'd' = -1. "ab" against "abc" ends with num 0 and returns 2 - 3 =
    /// -1.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe int CharCompare(char* a, uint aLength, char* b, uint bLength)
    {
        uint num = ((aLength <= bLength) ? aLength : bLength);
        while (num >= 10)
        {
            // Five 32-bit reads cover ten chars. Each read after the first moves both pointers
            // before reading, so when the chain stops early, a and b already point at the pair
            // that differed.
            if (*(int*)a == *(int*)b &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2))
            {
                a += 2;
                b += 2;
                num -= 10u;
                continue;
            }

            // The word that differed holds two chars. The lower-address char decides first; if it
            // matches, the second char must be the one that differs.
            if (*a != *b)
            {
                return a[0] - b[0];
            }
            return a[1] - b[1];
        }

        // The remaining pairs are checked one 32-bit read at a time, so at most one char is left
        // after this loop.
        while (num >= 2)
        {
            if (*(int*)a != *(int*)b)
            {
                if (*a != *b)
                {
                    return a[0] - b[0];
                }
                return a[1] - b[1];
            }

            a += 2;
            b += 2;
            num -= 2u;
        }

        // Every shared char matched, so the longer buffer sorts after the shorter one.
        if (num == 0)
        {
            return (int)(aLength - bLength);
        }

        // One odd char remains. If it matches too, the length difference decides.
        if (*a != *b)
        {
            return a[0] - b[0];
        }

        return (int)(aLength - bLength);
    }

    /// <summary>
    /// Same pairwise algorithm as the uint overload, but with signed lengths and the length
    /// difference returned as an int directly.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe int CharCompare(char* a, int aLength, char* b, int bLength)
    {
        int num = ((aLength <= bLength) ? aLength : bLength);
        while (num >= 10)
        {
            if (*(int*)a == *(int*)b &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2))
            {
                a += 2;
                b += 2;
                num -= 10;
                continue;
            }

            if (*a != *b)
            {
                return a[0] - b[0];
            }
            return a[1] - b[1];
        }

        while (num >= 2)
        {
            if (*(int*)a != *(int*)b)
            {
                if (*a != *b)
                {
                    return a[0] - b[0];
                }
                return a[1] - b[1];
            }

            a += 2;
            b += 2;
            num -= 2;
        }

        if (num == 0)
        {
            return aLength - bLength;
        }

        if (*a != *b)
        {
            return a[0] - b[0];
        }

        return aLength - bLength;
    }

    /// <summary>
    /// ulong-length form of the same pairwise comparison; the char or length difference is cast to
    /// int.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe int CharCompare(char* a, ulong aLength, char* b, ulong bLength)
    {
        ulong num = ((aLength <= bLength) ? aLength : bLength);
        while (num >= 10)
        {
            if (*(int*)a == *(int*)b &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2))
            {
                a += 2;
                b += 2;
                num -= 10;
                continue;
            }

            if (*a != *b)
            {
                return a[0] - b[0];
            }
            return a[1] - b[1];
        }

        while (num >= 2)
        {
            if (*(int*)a != *(int*)b)
            {
                if (*a != *b)
                {
                    return a[0] - b[0];
                }
                return a[1] - b[1];
            }

            a += 2;
            b += 2;
            num -= 2;
        }

        if (num == 0)
        {
            return (int)(aLength - bLength);
        }

        if (*a != *b)
        {
            return a[0] - b[0];
        }

        return (int)(aLength - bLength);
    }

    /// <summary>
    /// long-length form of the same pairwise comparison.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe int CharCompare(char* a, long aLength, char* b, long bLength)
    {
        long num = ((aLength <= bLength) ? aLength : bLength);
        while (num >= 10)
        {
            if (*(int*)a == *(int*)b &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2) &&
                *(int*)(a += 2) == *(int*)(b += 2))
            {
                a += 2;
                b += 2;
                num -= 10;
                continue;
            }

            if (*a != *b)
            {
                return a[0] - b[0];
            }
            return a[1] - b[1];
        }

        while (num >= 2)
        {
            if (*(int*)a != *(int*)b)
            {
                if (*a != *b)
                {
                    return a[0] - b[0];
                }
                return a[1] - b[1];
            }

            a += 2;
            b += 2;
            num -= 2;
        }

        if (num == 0)
        {
            return (int)(aLength - bLength);
        }

        if (*a != *b)
        {
            return a[0] - b[0];
        }

        return (int)(aLength - bLength);
    }

    /// <summary>
    /// Ordinal equality of charCount chars. An odd first char is checked alone so that an even
    /// count remains. Blocks of sixteen chars are then compared as four 64-bit reads, and the
    /// remaining pairs as 32-bit reads. Example: charCount 37 checks 1 char, then 37 &gt;&gt; 4 = 2
    /// blocks (32 chars), then (37 &gt;&gt; 1) &amp; 7 = 2 pairs (4 chars), 37 chars in all.
    /// </summary>
    [CLSCompliant(false)]
    [SkipLocalsInit]
    public static unsafe bool CharEquals(char* a, char* b, uint charCount)
    {
        if (charCount != 0)
        {
            if ((charCount & 1) != 0)
            {
                if (*a != *b)
                {
                    return false;
                }

                a++;
                b++;
            }

            for (uint i = charCount >> 4; i > 0; i--)
            {
                // The first two reads cover chars 0-3 and 4-7 of the block. Indexing the long
                // pointer by 2 and 3 reaches chars 8-11 and 12-15.
                if (*(long*)a != *(long*)b || *(long*)(a + 4) != *(long*)(b + 4) || ((long*)a)[2] != ((long*)b)[2] || ((long*)a)[3] != ((long*)b)[3])
                {
                    return false;
                }


                a += 16;
                b += 16;
            }

            // After the odd char and the whole blocks, (charCount >> 1) & 7 is the number of pairs
            // left, from 0 to 7.
            for (uint i = (charCount >> 1) & 7; i > 0; i--)
            {
                if (*(int*)a != *(int*)b)
                {
                    return false;
                }


                a += 2;
                b += 2;
            }
        }

        return true;
    }

    /// <summary>
    /// Signed-count form. A zero count is equal and a negative count returns false. Positive counts
    /// follow the same order as the uint overload: odd char, sixteen-char blocks, then pairs.
    /// </summary>
    [CLSCompliant(false)]
    [SkipLocalsInit]
    public static unsafe bool CharEquals(char* a, char* b, int charCount)
    {
        if (charCount > 0)
        {
            if ((charCount & 1) != 0)
            {
                if (*a != *b)
                {
                    return false;
                }

                a++;
                b++;
            }

            for (uint num = (uint)charCount >>> 4; num > 0; num--)
            {
                if (*(long*)a != *(long*)b || *(long*)(a + 4) != *(long*)(b + 4) || ((long*)a)[2] != ((long*)b)[2] || ((long*)a)[3] != ((long*)b)[3])
                {
                    return false;
                }


                a += 16;
                b += 16;
            }

            for (uint num = ((uint)charCount >>> 1) & 7u; num > 0; num--)
            {
                if (*(int*)a != *(int*)b)
                {
                    return false;
                }


                a += 2;
                b += 2;
            }
        }
        else if (charCount != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The provider is turned into a TextInfo by GetTextInfo, which falls back to the current
    /// culture, and the buffers are then compared ignoring case.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, uint charCount, IFormatProvider? provider)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, provider.GetTextInfo());
    }

    /// <summary>
    /// A null culture means the current culture's casing rules.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, uint charCount, CultureInfo? cultureInfo)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, (cultureInfo ?? CultureInfo.CurrentCulture).TextInfo);
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, uint charCount, TextInfo? textInfo)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, textInfo ?? CultureInfo.CurrentCulture.TextInfo);
    }

    /// <summary>
    /// Case-insensitive equality in the same step order as CharEquals: odd char, sixteen-char
    /// blocks, then pairs. A 64-bit or 32-bit word that matches exactly is accepted with no casing
    /// work. Only a word that differs has each of its chars lowered with textInfo.ToLower and
    /// compared. textInfo must not be null; every public overload shown resolves it before calling.
    /// </summary>
    [SkipLocalsInit]
    internal static unsafe bool CharEqualsIgnoreCaseUnchecked(char* a, char* b, uint charCount, TextInfo textInfo)
    {
        if (charCount != 0)
        {
            if ((charCount & 1) != 0)
            {
                if (*a != *b && textInfo.ToLower(*a) != textInfo.ToLower(*b))
                {
                    return false;
                }

                a++;
                b++;
            }

            for (uint i = charCount >> 4; i > 0; i--)
            {
                // Each of the four checks covers four chars. The pointers move by four inside the
                // next condition, so a[0..3] always name the word just read, and the move after
                // the fourth check completes the sixteen chars.
                if (*(long*)a != *(long*)b && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                a += 4;
                b += 4;
            }

            for (uint i = (charCount >> 1) & 7; i > 0; i--)
            {
                // Pairs left after the blocks are compared as one 32-bit word and are lowered char
                // by char only when that word differs.
                if (*(int*)a != *(int*)b && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1])))
                    return false;


                a += 2;
                b += 2;
            }
        }

        return true;
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, int charCount, IFormatProvider? provider)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, provider.GetTextInfo());
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, int charCount, CultureInfo? cultureInfo)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, (cultureInfo ?? CultureInfo.CurrentCulture).TextInfo);
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCase(char* a, char* b, int charCount, TextInfo? textInfo)
    {
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, textInfo ?? CultureInfo.CurrentCulture.TextInfo);
    }

    /// <summary>
    /// Signed-count form of the case-insensitive comparison: a zero count is equal, a negative
    /// count is unequal, and positive counts take the same path as the uint form.
    /// </summary>
    [SkipLocalsInit]
    internal static unsafe bool CharEqualsIgnoreCaseUnchecked(char* a, char* b, int charCount, TextInfo textInfo)
    {
        if (charCount > 0)
        {
            if ((charCount & 1) != 0)
            {
                if (*a != *b && textInfo.ToLower(*a) != textInfo.ToLower(*b))
                {
                    return false;
                }

                a++;
                b++;
            }

            for (uint num = (uint)charCount >>> 4; num > 0; num--)
            {
                if (*(long*)a != *(long*)b && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                if (*(long*)(a += 4) != *(long*)(b += 4) && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1]) || textInfo.ToLower(a[2]) != textInfo.ToLower(b[2]) || textInfo.ToLower(a[3]) != textInfo.ToLower(b[3])))
                    return false;


                a += 4;
                b += 4;
            }

            for (uint num = ((uint)charCount >>> 1) & 7u; num > 0; num--)
            {
                if (*(int*)a != *(int*)b && (textInfo.ToLower(a[0]) != textInfo.ToLower(b[0]) || textInfo.ToLower(a[1]) != textInfo.ToLower(b[1])))
                    return false;


                a += 2;
                b += 2;
            }
        }
        else if (charCount != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// With ignoreCase false the comparison is ordinal; otherwise the current culture's TextInfo
    /// decides.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, uint charCount, bool ignoreCase)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, CultureInfo.CurrentCulture.TextInfo);
    }

    /// <summary>
    /// provider matters only when ignoreCase is true, and is then turned into a TextInfo by
    /// GetTextInfo.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, uint charCount, bool ignoreCase, IFormatProvider? provider)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, provider.GetTextInfo());
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, uint charCount, bool ignoreCase, CultureInfo? cultureInfo)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, (cultureInfo ?? CultureInfo.CurrentCulture).TextInfo);
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, uint charCount, bool ignoreCase, TextInfo? textInfo)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, textInfo ?? CultureInfo.CurrentCulture.TextInfo);
    }

    /// <summary>
    /// Signed-count counterparts of the four overloads above, with the same ignoreCase dispatch and
    /// the same null fallbacks.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, int charCount, bool ignoreCase)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, CultureInfo.CurrentCulture.TextInfo);
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, int charCount, bool ignoreCase, IFormatProvider? provider)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, provider.GetTextInfo());
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, int charCount, bool ignoreCase, CultureInfo? cultureInfo)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, (cultureInfo ?? CultureInfo.CurrentCulture).TextInfo);
    }

    [CLSCompliant(false)]
    public static unsafe bool CharEquals(char* a, char* b, int charCount, bool ignoreCase, TextInfo? textInfo)
    {
        if (!ignoreCase)
        {
            return CharEquals(a, b, charCount);
        }
        return CharEqualsIgnoreCaseUnchecked(a, b, charCount, textInfo ?? CultureInfo.CurrentCulture.TextInfo);
    }

    /// <summary>
    /// The culture a provider stands for, or the TextInfo it supplies; otherwise, as for a null
    /// provider, the current culture's.
    /// </summary>
    private static TextInfo GetTextInfo(this IFormatProvider? provider)
    {
        return (provider as CultureInfo)?.TextInfo ?? provider?.GetFormat(typeof(TextInfo)) as TextInfo ?? CultureInfo.CurrentCulture.TextInfo;
    }

    /// <summary>Ordinal hash; null hashes to 0.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int GetHashCode2(this string? value)
    {
        return value is null ? 0 : value.GetHashCode();
    }

    /// <summary>Ordinal hash that ignores case, so it agrees with EqualsIgnoreCase; null hashes to 0.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int GetHashCodeIgnoreCase(this string? value)
    {
        return value is null ? 0 : value.GetHashCode(StringComparison.OrdinalIgnoreCase);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinal(this string? a, string? b)
    {
        return string.CompareOrdinal(a, b);
    }

    /// <summary>
    /// Compares the first length chars of both strings, starting at index 0 in each.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinal(this string? a, string? b, int length)
    {
        return string.CompareOrdinal(a, 0, b, 0, length);
    }

    /// <summary>
    /// Compares length chars of a from indexA with length chars of b from index 0; the next
    /// overload swaps which string is offset.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinal(this string? a, int indexA, string? b, int length)
    {
        return string.CompareOrdinal(a, indexA, b, 0, length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinal(this string? a, string? b, int indexB, int length)
    {
        return string.CompareOrdinal(a, 0, b, indexB, length);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinal(this string? a, int indexA, string? b, int indexB, int length)
    {
        return string.CompareOrdinal(a, indexA, b, indexB, length);
    }

    /// <summary>
    /// When the runtime switch is set, the framework's OrdinalIgnoreCase comparison is used as it
    /// stands. Otherwise the same reference, including two nulls, gives 0, a null sorts before any
    /// string, and two non-null strings go to Ordinal.CompareStringIgnoreCase with their full
    /// lengths.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int CompareOrdinalIgnoreCase(
        this string?
            value, [
                               NotNullIfNotNull("value")]
        string? comparand)
    {
        if (RuntimeInformationX.UseOriginalForStrings())
        {
            return string.Compare(value, comparand, StringComparison.OrdinalIgnoreCase);
        }
        if ((object?)value == (object?)comparand)
        {
            return 0;
        }
        if (value == null)
        {
            return -1;
        }
        if (comparand == null)
        {
            return 1;
        }
        return Ordinal.CompareStringIgnoreCase(ref PinnedString.Pin(value).FirstChar, (uint)value.Length, ref PinnedString.Pin(comparand).FirstChar, (uint)comparand.Length);
    }

    /// <summary>
    /// Compares only the first count chars of each string, ignoring case. Both strings must be
    /// non-null and at least count long. The uint casts make a negative count look huge, so it
    /// throws as well. The same instance or a zero count gives 0 without comparing.
    /// </summary>
    public static int CompareOrdinalIgnoreCase(
        this string? value, [
                                  NotNullIfNotNull("value")]
        string? comparand, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException(value == null ? ThrowArg.value : ThrowArg.comparand);
        }

        if ((uint)value.Length < (uint)count || (uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if ((object)value == (object)comparand || count == 0)
        {
            return 0;
        }

        return Ordinal.CompareStringIgnoreCase(ref PinnedString.Pin(value).FirstChar, (uint)count, ref PinnedString.Pin(comparand).FirstChar, (uint)count);
    }

    /// <summary>
    /// True when value ends with all of comparand, compared ordinally. The same instance or an
    /// empty comparand gives true, and a comparand longer than value gives false. Example: "hello"
    /// and "llo" give num 3 and num2 5, so the last 3 chars, from index 2, are compared.
    /// </summary>
    public static bool EndsWithOrdinal(this string? value,
        [NotNullIfNotNull("value")]
string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((object)value != (object)comparand)
        {
            int num;
            if ((num = comparand.Length) != 0)
            {
                int num2;
                if ((uint)(num2 = value.Length) >= (uint)num)
                {
                    return string.CompareOrdinal(value, num2 - num, comparand, 0, num) == 0;
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Tests whether value ends with the first count chars of comparand. count must not exceed
    /// comparand's length, and a zero count gives true. Example: value "report.txt", comparand
    /// ".txt!" and count 4 compare value from index 6 with ".txt".
    /// </summary>
    public static bool EndsWithOrdinalCount(this string? value,
        [NotNullIfNotNull("value")]
        string? comparand, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0)
        {
            int num;
            if ((uint)(num = value.Length) >= (uint)count)
            {
                // The same instance with count equal to its length would compare the string with
                // itself, so the scan is skipped.
                return ((object)value == (object)comparand && count == num) || string.CompareOrdinal(value, num - count, comparand, 0, count) == 0;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Tests whether value ends with the tail of comparand that starts at comparandIndex.
    /// comparandIndex may equal comparand's length, which leaves nothing to match and gives true.
    /// Example: comparand "xxabc" with comparandIndex 2 gives num 3, so the last 3 chars of value
    /// are compared with "abc".
    /// </summary>
    public static bool EndsWithOrdinal(this string? value, [NotNullIfNotNull("value")]
    string? comparand, int comparandIndex)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        int num;
        if ((uint)(num = comparand.Length) < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((num -= comparandIndex) != 0)
        {
            int num2;
            if ((uint)(num2 = value.Length) >= (uint)num)
            {
                // The same instance with equal lengths can only occur with comparandIndex 0, where
                // the string would be matched against itself.
                return ((object)value == (object)comparand && num == num2) || string.CompareOrdinal(value, num2 - num, comparand, comparandIndex, num) == 0;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// valueEndIndex is the inclusive index of the last char of value that must match, so it has to
    /// lie below value's length. The comparand must then fit in value[0..valueEndIndex]. Example:
    /// value "abcdef", valueEndIndex 3 and comparand "cd" give a start of 3 - 2 + 1 = 2, and
    /// value[2..3] is compared.
    /// </summary>
    public static bool EndsWithOrdinal(this string? value, int valueEndIndex, [NotNullIfNotNull("value")]
string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((uint)value.Length <= (uint)valueEndIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("valueEndIndex");
        }

        int num;
        if ((num = comparand.Length) != 0)
        {
            // The start goes negative when comparand is longer than the part of value up to
            // valueEndIndex.
            valueEndIndex = valueEndIndex - num + 1;
            // For the same instance, a start of 0 makes both ranges value[0..num), so no
            // comparison is needed.
            if ((object)value != (object)comparand || valueEndIndex != 0)
            {
                // Adding num to the start as uint wraps below num exactly when the start is
                // negative. A start of -2 with num 4 gives 2, which fails. A start of 0 or more
                // gives valueEndIndex + 1, which is at least num.
                return ((uint)valueEndIndex + (uint)num) >= (uint)num && string.CompareOrdinal(value, valueEndIndex, comparand, 0, num) == 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Like the overload above, but the part of comparand that is matched is its tail from
    /// comparandIndex, and that tail must end at valueEndIndex. The same instance with a start
    /// equal to comparandIndex would compare a range with itself, so it gives true.
    /// </summary>
    public static bool EndsWithOrdinal(this string? value, int valueEndIndex, [NotNullIfNotNull("value")]
    string? comparand, int comparandIndex)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((uint)value.Length <= (uint)valueEndIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("valueEndIndex");
        }

        int num;
        if ((uint)(num = comparand.Length) < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((num -= comparandIndex) != 0)
        {
            // Example: value "abcdef", valueEndIndex 4, comparand "zzde" and comparandIndex 2 give
            // num 2 and a start of 3, so value[3..4] is matched against "de".
            valueEndIndex = valueEndIndex - num + 1;
            if ((object)value != (object)comparand || valueEndIndex != comparandIndex)
            {
                return ((uint)valueEndIndex + (uint)num) >= (uint)num && string.CompareOrdinal(value, valueEndIndex, comparand, comparandIndex, num) == 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Matches the first count chars of comparand so that they end at the inclusive index
    /// valueEndIndex of value. The start is valueEndIndex - count + 1, and the uint sum check
    /// rejects a negative start, as in the overloads above.
    /// </summary>
    public static bool EndsWithOrdinalCount(this string? value, int valueEndIndex, [NotNullIfNotNull("value")] string? comparand, int count)
{
    if (value == null || comparand == null)
    {
        Throw.ArgumentNullException((value == null) ? "value" : "comparand");
    }

    if ((uint)value.Length <= (uint)valueEndIndex)
    {
        Throw.ArgumentOutOfRangeException_Index("valueEndIndex");
    }

    if ((uint)comparand.Length < (uint)count)
    {
        Throw.ArgumentOutOfRangeException_Count_count();
    }

    if (count != 0)
    {
        valueEndIndex = valueEndIndex - count + 1;
        if ((object)value != (object)comparand || valueEndIndex != 0)
        {
            return ((uint)valueEndIndex + (uint)count) >= (uint)count && string.CompareOrdinal(value, valueEndIndex, comparand, 0, count) == 0;
        }
    }

    return true;
}

    /// <summary>
    /// Matches count chars of comparand, taken from comparandIndex, against the last count chars of
    /// value. comparandIndex and count are checked one after the other against comparand, so each
    /// failure names its own argument in the exception.
    /// </summary>
    public static bool EndsWithOrdinal(this string? value, [NotNullIfNotNull("value")]
    string? comparand, int comparandIndex, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((uint)comparand.Length < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((uint)(comparand.Length - comparandIndex) < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0)
        {
            int num;
            if ((uint)(num = value.Length) >= (uint)count)
            {
                return ((object)value == (object)comparand && count == num) || string.CompareOrdinal(value, num - count, comparand, comparandIndex, count) == 0;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Most general suffix test: count chars of comparand, taken from comparandIndex, must end at
    /// the inclusive index valueEndIndex of value. All three ranges are validated before the start
    /// is derived, and a valid call with count 0 gives true.
    /// </summary>
    public static bool EndsWithOrdinal(this string? value, int valueEndIndex, [NotNullIfNotNull("value")]
    string? comparand, int comparandIndex, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if ((uint)value.Length <= (uint)valueEndIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("valueEndIndex");
        }

        if ((uint)comparand.Length < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((uint)(comparand.Length - comparandIndex) < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0)
        {
            valueEndIndex = valueEndIndex - count + 1;
            if ((object)value != (object)comparand || valueEndIndex != comparandIndex)
            {
                return ((uint)valueEndIndex + (uint)count) >= (uint)count && string.CompareOrdinal(value, valueEndIndex, comparand, comparandIndex, count) == 0;
            }
        }

        return true;
    }

    /// <summary>
    /// True only when value is exactly one char long and that char equals comparand. Null or any
    /// other length gives false.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool FirstCharEquals(this string? value, char comparand)
    {
        if (value != null && (value.Length == 1) & PinnedString.Pin(value).FirstChar == comparand)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares the first chars of two non-empty strings. A null throws ArgumentNullException, and
    /// an empty string throws ArgumentException naming the empty argument, with value checked
    /// first.
    /// </summary>
    public static bool FirstCharEquals(
        string? value, [
                                       NotNullIfNotNull("value")]
        string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? "value" : "comparand");
        }

        if (value.Length == 0 || comparand.Length == 0)
        {
            throw new ArgumentException("Must not be empty.", (value.Length == 0) ? "value" : "comparand");
        }

        if (!((object)value == (object)comparand || PinnedString.Pin(value).FirstChar == PinnedString.Pin(comparand).FirstChar))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes the invariant upper-case form of srcLength chars into dst. Overlapping buffers throw,
    /// and a destination shorter than the source is left untouched.
    /// </summary>
    private static void ToUpperOrdinal(ref char src, int srcLength, ref char dst, int dstLength)
    {
        if (MemoryMarshal.CreateReadOnlySpan(ref src, srcLength).Overlaps(MemoryMarshal.CreateReadOnlySpan(ref dst, dstLength)))
        {
            throw new InvalidOperationException("This operation is invalid on overlapping buffers.");
        }
        if ((uint)dstLength >= (uint)srcLength)
        {
            // Invariant mode takes priority over NLS, and otherwise ordinal casing tables are
            // used. The public invariant mapping follows the same mode inside the runtime.
            if (GlobalizationModeSettings.Invariant)
            {
                MemoryMarshal.CreateReadOnlySpan(ref src, srcLength).ToUpperInvariant(MemoryMarshal.CreateSpan(ref dst, srcLength));
            }
            else if (GlobalizationModeSettings.UseNls)
            {
                MemoryMarshal.CreateReadOnlySpan(ref src, srcLength).ToUpperInvariant(MemoryMarshal.CreateSpan(ref dst, srcLength));
            }
            else
            {
                MemoryMarshal.CreateReadOnlySpan(ref src, srcLength).ToUpperInvariant(MemoryMarshal.CreateSpan(ref dst, srcLength));
            }
        }
    }

    /// <summary>
    /// Upper-cases one surrogate pair. The two halves form a Rune, invariant casing maps it, and
    /// its UTF-16 encoding is read back into hr and lr. The Rune constructor throws if h and l are
    /// not a valid high and low surrogate pair.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void SurrogateCasing_ToUpper(char h, char l, out char hr, out char lr)
    {
        Span<char> pair = stackalloc char[2];
        Rune.ToUpperInvariant(new Rune(h, l)).EncodeToUtf16(pair);
        hr = pair[0];
        lr = pair[1];
    }

    /// <summary>
    /// Tests whether the invariant culture, ignoring case, treats the ASCII lower-case alphabet as
    /// equal to the upper-case one. The comparison runs only while the cache byte is still 0, and
    /// its answer is then stored as 1 or 2.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [SkipLocalsInit]
    private static bool IsAsciiCasingSameAsInvariant()
    {
        ref byte isAsciiCasingSameAsInvariant = ref _IsAsciiCasingSameAsInvariant;
        if (isAsciiCasingSameAsInvariant == 0)
        {
            isAsciiCasingSameAsInvariant = ((CultureInfo.InvariantCulture.CompareInfo.Compare("abcdefghijklmnopqrstuvwxyz", "ABCDEFGHIJKLMNOPQRSTUVWXYZ", CompareOptions.IgnoreCase) == 0) ? ((byte)2) : ((byte)1));
        }
        return isAsciiCasingSameAsInvariant == 2;
    }

    /// <summary>
    /// True when the named culture, ignoring case, treats dotless ı as equal to I, which is
    /// Turkish-style i casing. The culture is looked up by name on every call.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool NeedsTurkishCasing(string localeName)
    {
        return CultureInfo.GetCultureInfo(localeName).CompareInfo.Compare("ı", "I", CompareOptions.IgnoreCase) == 0;
    }


    /// <summary>
    /// Upper-cases or lower-cases srcLen chars through ChangeCase. An empty locale name selects the
    /// invariant culture. Locales with Turkish-style i casing use tr-TR rules, and every other
    /// locale uses invariant rules.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static unsafe void IcuChangeCase(string localeName, char* src, int srcLen, char* dstBuffer, int dstBufferCapacity, bool bToUpper)
    {
        if (localeName.Length == 0)
        {
            ChangeCase(src, srcLen, dstBuffer, dstBufferCapacity, bToUpper, CultureInfo.InvariantCulture);
            return;
        }

        // The Turkish flag is computed from the locale name passed to each call.
        if (NeedsTurkishCasing(localeName))
        {
            ChangeCase(src, srcLen, dstBuffer, dstBufferCapacity, bToUpper, CultureInfo.GetCultureInfo("tr-TR"));
        }
        else
        {
            ChangeCase(src, srcLen, dstBuffer, dstBufferCapacity, bToUpper, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Maps srcLen chars into the destination buffer with the casing rules of culture.
    /// </summary>
    private static unsafe void ChangeCase(char* src, int srcLen, char* dstBuffer, int dstBufferCapacity, bool bToUpper, CultureInfo culture)
    {
        var source = new ReadOnlySpan<char>(src, srcLen);
        var destination = new Span<char>(dstBuffer, dstBufferCapacity);
        // ToUpper and ToLower on spans return how many chars they wrote; that count is not used
        // here.
        _ = bToUpper ? source.ToUpper(destination, culture) : source.ToLower(destination, culture);
    }

    /// <summary>
    /// Ordinal equality. When the runtime switch is set, string.Equals is used. Otherwise the same
    /// reference, including two nulls, is equal; one null or differing lengths is unequal; two
    /// empty strings are equal; and everything else goes to Ordinal.Equals over the shared length.
    /// </summary>
    [SkipLocalsInit]
    public static bool Equals2(this string? value, [NotNullIfNotNull("value")] string? comparand)
    {
        if (RuntimeInformationX.UseOriginalForStrings())
        {
            return string.Equals(value, comparand);
        }
        if ((object?)value != (object?)comparand)
        {
            if (value == null || comparand == null)
            {
                return false;
            }
            int length = value.Length;
            if (comparand.Length != length)
            {
                return false;
            }
            if (length != 0)
            {
                return Ordinal.Equals(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)length);
            }
        }

        return true;
    }

    /// <summary>
    /// Delegates to Equals2, so it follows the same null and length rules.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Equals([NotNullIfNotNull("comparand")] string? value, string? comparand)
    {
        return value.Equals2(comparand);
    }

    /// <summary>
    /// Same shortcut order as Equals2, but the final step calls Ordinal.EqualsIgnoreCase.
    /// </summary>
    [SkipLocalsInit]
    public static bool EqualsIgnoreCase(this string? value, [NotNullIfNotNull("value")] string? comparand)
    {
        if (RuntimeInformationX.UseOriginalForStrings())
        {
            return string.Equals(value, comparand, StringComparison.OrdinalIgnoreCase);
        }
        if ((object?)value != (object?)comparand)
        {
            if (value == null || comparand == null)
            {
                return false;
            }
            int length = value.Length;
            if (comparand.Length != length)
            {
                return false;
            }
            if (length != 0)
            {
                return Ordinal.EqualsIgnoreCase(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)length);
            }
        }

        return true;
    }

    /// <summary>
    /// The runtime switch is tested here as well as in the two methods this dispatches to, so the
    /// framework path can be taken directly with the matching StringComparison.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool Equals(this string? value, [NotNullIfNotNull("comparand")] string? comparand, bool ignoreCase)
    {
        if (RuntimeInformationX.UseOriginalForStrings())
        {
            return string.Equals(value, comparand, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
        if (ignoreCase)
        {
            return value.EqualsIgnoreCase(comparand);
        }
        return value.Equals2(comparand);
    }

    /// <summary>
    /// Compares the first count chars of two strings ordinally. Both must be non-null and at least
    /// count long, and a negative count turns into a large uint and throws. The same instance or a
    /// zero count is equal without reading any chars.
    /// </summary>
    public static bool Equals(int count, string? value, string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? ThrowArg.value : ThrowArg.comparand);
        }

        if ((uint)value.Length < (uint)count || (uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (!((object)value == (object)comparand || count == 0 || Ordinal.Equals(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)count)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Case-insensitive form of the count-limited comparison, with the same argument checks and
    /// shortcuts.
    /// </summary>
    public static bool EqualsIgnoreCase(int count, string? value, string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? ThrowArg.value : ThrowArg.comparand);
        }

        if ((uint)value.Length < (uint)count || (uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (!((object)value == (object)comparand || count == 0 || Ordinal.EqualsIgnoreCase(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)count)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Ordinal equality of count chars of value from valueIndex and of comparand from
    /// comparandIndex; a range past the end of either string throws.
    /// </summary>
    public static bool Equals(string value, int valueIndex, string comparand, int comparandIndex, int count)
    {
        return value.AsSpan(valueIndex, count).SequenceEqual(comparand.AsSpan(comparandIndex, count));
    }

    /// <summary>
    /// Count-limited comparison that picks the ordinal or the case-insensitive Ordinal routine
    /// after the shared checks.
    /// </summary>
    public static bool Equals(int count, string? value, string? comparand, bool ignoreCase)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value == null) ? ThrowArg.value : ThrowArg.comparand);
        }

        if ((uint)value.Length < (uint)count || (uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (!((object)value == (object)comparand || count == 0))
        {
            if (ignoreCase)
            {
                return Ordinal.EqualsIgnoreCase(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)count);
            }
            return Ordinal.Equals(ref Unsafe.GetFirstCharReference(value), ref Unsafe.GetFirstCharReference(comparand), (uint)count);
        }

        return true;
    }

    /// <summary>
    /// A negative count is unequal and zero is equal; positive counts go to the uint form.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCaseAscii(char* a, char* b, int charCount)
    {
        if (charCount <= 0)
        {
            return charCount == 0;
        }
        return CharEqualsIgnoreCaseAscii(a, b, (uint)charCount);
    }

    /// <summary>
    /// ASCII-only case-insensitive equality. The buffers are walked from the end towards the start
    /// by byte offset: sixteen bytes at a time as two 64-bit words, then four bytes at a time, then
    /// a final single char at offset 0. Example: charCount 11 is 22 bytes; one sixteen-byte round
    /// reads offsets 14 and 6, the four-byte loop reads offset 2, and the last char is read at
    /// offset 0.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCaseAscii(char* a, char* b, uint charCount)
    {
        if (charCount == 0)
        {
            return true;
        }

        // Shifting left by one turns the char count into a byte count, since each char is two
        // bytes.
        nuint byteCount = (nuint)charCount << 1;
        while (byteCount >= 16)
        {
            for (int step = 0; step < 2; step++)
            {
                byteCount -= 8;
                ulong num4 = *(ulong*)((byte*)a + byteCount);
                ulong num3 = *(ulong*)((byte*)b + byteCount);
                // A word that differs only passes when every differing lane differs solely in the
                // 0x20 case bit and is an ASCII letter. For a single lane, masking with 0xFFDF
                // folds lowercase into uppercase, and the result must lie in 65..90.
                if (num4 != num3 && !AsciiLanesEqualIgnoreCase(num4, num3, 4))
                {
                    return false;
                }
            }
        }

        while (byteCount >= 4)
        {
            byteCount -= 4;
            uint num2 = *(uint*)((byte*)a + byteCount);
            uint num = *(uint*)((byte*)b + byteCount);
            if (num2 != num && !AsciiLanesEqualIgnoreCase(num2, num, 2))
            {
                return false;
            }
        }

        // An odd char count leaves two bytes, which are always the first char. Example: 'a' (0x61)
        // against 'A' (0x41) passes. '`' (0x60) against '@' (0x40) differs only in 0x20, but 64 -
        // 65 wraps to a large uint and fails the letter check.
        if (byteCount != 0 && *a != *b)
        {
            if (((*a ^ *b) & 0xFFDF) != 0)
            {
                return false;
            }
            return (uint)((*a & 0xFFDF) - 65) <= 25u;
        }

        return true;
    }

    /// <summary>
    /// Same backward walk, but with a native-sized count, so the byte count needs no widening.
    /// </summary>
    [CLSCompliant(false)]
    public static unsafe bool CharEqualsIgnoreCaseAscii(char* a, char* b, nuint charCount)
    {
        if (charCount == 0)
        {
            return true;
        }

        nuint byteCount = charCount << 1;
        while (byteCount >= 16)
        {
            for (int step = 0; step < 2; step++)
            {
                byteCount -= 8;
                ulong num4 = *(ulong*)((byte*)a + byteCount);
                ulong num3 = *(ulong*)((byte*)b + byteCount);
                if (num4 != num3 && !AsciiLanesEqualIgnoreCase(num4, num3, 4))
                {
                    return false;
                }
            }
        }

        while (byteCount >= 4)
        {
            byteCount -= 4;
            uint num2 = *(uint*)((byte*)a + byteCount);
            uint num = *(uint*)((byte*)b + byteCount);
            if (num2 != num && !AsciiLanesEqualIgnoreCase(num2, num, 2))
            {
                return false;
            }
        }

        if (byteCount != 0 && *a != *b)
        {
            if (((*a ^ *b) & 0xFFDF) != 0)
            {
                return false;
            }
            return (uint)((*a & 0xFFDF) - 65) <= 25u;
        }

        return true;
    }

    /// <summary>
    /// Checks the lowest lanes 16-bit lanes of two words. Equal lanes pass; unequal lanes must
    /// differ only in the 0x20 bit and, once that bit is cleared, must be 'A' to 'Z'. Shifting both
    /// words by 16 after each lane brings the next lane down.
    /// </summary>
    private static bool AsciiLanesEqualIgnoreCase(ulong x, ulong y, int lanes)
    {
        for (int i = 0; i < lanes; i++, x >>= 16, y >>= 16)
        {
            uint p = (ushort)x, q = (ushort)y;
            if (p != q && ((p ^ q) != 0x20 || (uint)((p & 0xFFDF) - 65) > 25u))
            {
                return false;
            }
        }
        return true;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static bool IsNullOrEmpty([NotNullWhen(false)] string? value)
    {
        if (value != null)
        {
            return value.Length == 0;
        }
        return true;
    }

    /// <summary>
    /// Returns value without count chars starting at startIndex, built in a newly allocated string.
    /// startIndex may equal the length, and a zero count returns the same instance. The kept length
    /// num must still be at least startIndex, which rejects a count that reaches past the end.
    /// Removing everything returns string.Empty. Example: "abcdef" with startIndex 2 and count 3
    /// gives num 3; "ab" is copied, the source jumps to index 5, and num2 = 1 copies 'f', giving
    /// "abf".
    /// </summary>
    public static unsafe string RemoveFast(this string value, int startIndex, int count)
    {
        if (value == null)
        {
            Throw.ArgumentNullException_value();
        }

        int num;
        if ((uint)(num = value.Length) < (uint)startIndex)
        {
            Throw.ArgumentOutOfRangeException_Index(ThrowArg.startIndex);
        }

        if (count == 0)
        {
            return value;
        }

        if ((uint)(num -= count) < (uint)startIndex)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (num == 0)
        {
            return string.Empty;
        }

        string text = Unsafe.FastAllocateString(num);
        fixed (char* ptr = &PinnedString.Pin(text).FirstChar)
        {
            fixed (char* ptr2 = &PinnedString.Pin(value).FirstChar)
            {
                char* ptr3 = ptr;
                char* ptr4 = ptr2;
                // A one-char run is copied directly instead of through Unsafe.CharCopy.
                if (startIndex == 1)
                {
                    *ptr3++ = *ptr4;
                }
                else if (startIndex != 0)
                {
                    Unsafe.CharCopy(ptr3, ptr4, (uint)startIndex);
                    ptr3 += startIndex;
                }

                // Jump over the removed chars; num2 is the number of chars after them.
                ptr4 += startIndex + count;
                int num2;
                if ((num2 = num - startIndex) == 1)
                {
                    *ptr3 = *ptr4;
                }
                else
                {
                    Unsafe.CharCopy(ptr3, ptr4, (uint)num2);
                }

                return text;
            }
        }
    }

    /// <summary>
    /// Same copy as RemoveFast with no argument checks: value must be non-null, and startIndex and
    /// count must describe a range inside it.
    /// </summary>
    public static unsafe string RemoveUnchecked(this string value, int startIndex, int count)
    {
        if (count == 0)
        {
            return value;
        }

        int num;
        if ((num = value.Length - count) == 0)
        {
            return string.Empty;
        }

        string text = Unsafe.FastAllocateString(num);
        fixed (char* ptr = &PinnedString.Pin(text).FirstChar)
        {
            fixed (char* ptr2 = &PinnedString.Pin(value).FirstChar)
            {
                char* ptr3 = ptr;
                char* ptr4 = ptr2;
                if (startIndex == 1)
                {
                    *ptr3++ = *ptr4;
                }
                else if (startIndex != 0)
                {
                    Unsafe.CharCopy(ptr3, ptr4, (uint)startIndex);
                    ptr3 += startIndex;
                }

                ptr4 += startIndex + count;
                int num2;
                if ((num2 = num - startIndex) == 1)
                {
                    *ptr3 = *ptr4;
                }
                else
                {
                    Unsafe.CharCopy(ptr3, ptr4, (uint)num2);
                }

                return text;
            }
        }
    }

    /// <summary>
    /// True when value begins with comparand. The same instance or an empty comparand gives true.
    /// Otherwise value must be at least as long, and the count-limited Equals compares
    /// comparand.Length chars.
    /// </summary>
    public static bool StartsWithOrdinal(
        this string? value, [
                            NotNullIfNotNull("value")]
        string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if (!((object)value == (object)comparand || comparand.Length == 0 || (uint)value.Length >= (uint)comparand.Length && Equals(comparand.Length, value, comparand)))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tests whether value begins with the first count chars of comparand. count must fit in
    /// comparand, and a zero count or the same instance gives true.
    /// </summary>
    public static bool StartsWithOrdinalCount(
        this string? value, [
                                                    NotNullIfNotNull("value")]
        string? comparand, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if ((uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (!(count == 0 || (object)value == (object)comparand || ((uint)value.Length >= (uint)count && Equals(count, value, comparand))))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Tests whether comparand appears in value starting at valueIndex, which may equal value's
    /// length. After the length check, the match is passed to the Equals overload that takes the
    /// count and valueIndex.
    /// </summary>
    public static bool StartsWithOrdinal(
        this string? value, int valueIndex, [
                                                     NotNullIfNotNull("value")]
        string? comparand)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if ((uint)value.Length < (uint)valueIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("valueIndex");
        }

        int length;
        if ((length = comparand.Length) != 0)
        {
            if ((uint)(value.Length - valueIndex) < (uint)length || !Equals(comparand.Length, value, valueIndex, comparand))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tests whether the first count chars of comparand appear in value at valueIndex. The same
    /// instance at valueIndex 0 gives true without a comparison, because the two ranges then
    /// coincide.
    /// </summary>
    public static bool StartsWithOrdinalCount(
        this string? value, int valueIndex, [
                                                          NotNullIfNotNull("value")]
        string? comparand, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if ((uint)value.Length < (uint)valueIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("valueIndex");
        }

        if ((uint)comparand.Length < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0 && (valueIndex != 0 || (object)value != (object)comparand) && ((uint)(value.Length - valueIndex) < (uint)count || !Equals(count, value, valueIndex, comparand)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Tests whether value begins with the tail of comparand from comparandIndex; an empty tail
    /// gives true.
    /// </summary>
    public static bool StartsWithOrdinal(
        this string? value, [
                            NotNullIfNotNull("value")]
        string comparand, int comparandIndex)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        int num;
        if ((uint)(num = comparand.Length) < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((num -= comparandIndex) != 0)
        {
            if ((uint)value.Length < (uint)num || !Equals(num, value, comparand, comparandIndex))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Tests whether value begins with count chars of comparand taken from comparandIndex; a valid
    /// call with count 0 gives true.
    /// </summary>
    public static bool StartsWithOrdinal(this string? value, [NotNullIfNotNull("value")] string comparand, int comparandIndex, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if ((uint)comparand.Length < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index("comparandIndex");
        }

        if ((uint)(comparand.Length - comparandIndex) < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0 && ((uint)value.Length < (uint)count || !Equals(count, value, comparand, comparandIndex)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Tests whether the tail of comparand from comparandIndex appears in value at valueIndex.
    /// Example: value "xxabc" with valueIndex 2, and comparand "-abc" with comparandIndex 1, give a
    /// tail of 3 chars; value has 3 chars left from index 2, so value[2..4] is compared with "abc".
    /// </summary>
    public static bool StartsWithOrdinal(
        this string? value, int valueIndex, [
                            NotNullIfNotNull("value")]
        string comparand, int comparandIndex)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        int num;
        // num2 starts at 0 because the || below skips its assignment when valueIndex is already
        // out of range.
        int num2 = 0;
        if ((uint)(num = value.Length) < (uint)valueIndex || (uint)(num2 = comparand.Length) < (uint)comparandIndex)
        {
            // The exception names valueIndex when that index is out of range, and comparandIndex
            // otherwise.
            Throw.ArgumentOutOfRangeException_Index(((uint)valueIndex > (uint)num) ? "valueIndex" : "comparandIndex");
        }

        if ((num2 -= comparandIndex) != 0 && (valueIndex != comparandIndex || (object)value != (object)comparand) && ((uint)(num - valueIndex) < (uint)num2 || !Equals(value, valueIndex, comparand, comparandIndex, num2)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Most general prefix test: count chars of comparand, taken from comparandIndex, must appear
    /// in value at valueIndex. The same instance with equal indexes would compare a range with
    /// itself, so it gives true.
    /// </summary>
    public static bool StartsWithOrdinal(this string? value, int valueIndex, [NotNullIfNotNull("value")] string comparand, int comparandIndex, int count)
    {
        if (value == null || comparand == null)
        {
            Throw.ArgumentNullException((value != null) ? ThrowArg.comparand : ThrowArg.value);
        }

        if ((uint)value.Length < (uint)valueIndex || (uint)comparand.Length < (uint)comparandIndex)
        {
            Throw.ArgumentOutOfRangeException_Index(((uint)value.Length >= (uint)valueIndex) ? "comparandIndex" : "valueIndex");
        }

        if ((uint)(comparand.Length - comparandIndex) < (uint)count)
        {
            Throw.ArgumentOutOfRangeException_Count_count();
        }

        if (count != 0 && (valueIndex != comparandIndex || (object)value != (object)comparand) && ((uint)(value.Length - valueIndex) < (uint)count || !Equals(value, valueIndex, comparand, comparandIndex, count)))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// TrimHelper's trimType codes are 2 for both ends, 1 for the end only and 0 for the start
    /// only.
    /// </summary>
    [SkipLocalsInit]
    public static string TrimFast(this string value)
    {
        return TrimHelper(value, 2);
    }

    [SkipLocalsInit]
    public static string TrimEndFast(this string value)
    {
        return TrimHelper(value, 1);
    }

    [SkipLocalsInit]
    public static string TrimStartFast(this string value)
    {
        return TrimHelper(value, 0);
    }

    /// <summary>
    /// Returns the index of the first non-white-space char and, through count, the length of the
    /// trimmed text, without allocating a string.
    /// </summary>
    public static int TrimSpanFast(this string value, out int count)
    {
        return TrimSpanHelper(value, out count);
    }

    /// <summary>
    /// Trims white space as string.Trim does; a string with nothing to trim comes back as the same
    /// instance.
    /// </summary>
    private static string TrimHelper(string value, int trimType)
    {
        return trimType == 2 ? value.Trim() : trimType == 1 ? value.TrimEnd() : value.TrimStart();
    }

    /// <summary>
    /// Returns where the text without leading and trailing white space starts, and its length in
    /// count.
    /// </summary>
    private static int TrimSpanHelper(string value, out int count)
    {
        // The start is the number of chars TrimStart removed. Example: "  ab " has a TrimStart
        // length of 3, so start is 2, and the rest, "ab ", trims to a count of 2. An
        // all-white-space string gives a start equal to its length and a count of 0.
        int start = value.Length - value.AsSpan().TrimStart().Length;
        count = value.AsSpan(start).TrimEnd().Length;
        return start;
    }

    /// <summary>Returns value from startIndex to its end.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string SubstringFast(this string value, int startIndex)
    {
        return value.Substring(startIndex);
    }

    /// <summary>Returns value without the chars from startIndex to its end.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static string RemoveFast(this string value, int startIndex)
    {
        // startIndex equal to the length makes count 0, so RemoveFast returns the same instance.
        return RemoveFast(value, startIndex, value.Length - startIndex);
    }

    /// <summary>
    /// Looks for c in a char buffer whose size byteCount is given in bytes, not chars.
    /// </summary>
    [SkipLocalsInit]
    private static unsafe bool TrimHelper_CharBufferContainsChar(char c, byte* b, nuint byteCount)
    {
        // Each iteration covers sixteen bytes, eight chars. The chain reads four chars, moves b by
        // eight bytes inside the condition, and reads four more; the step before continue moves
        // the last eight bytes. Example: 22 bytes (11 chars) give one eight-char block, then (22 &
        // 15) >> 2 = 1 pair, leaving 2 bytes for one final char.
        for (uint num = (uint)(byteCount >> 4); num > 0; num--)
        {
            if (*(ushort*)b != c && *(ushort*)(b + 2) != c && *(ushort*)(b + 4) != c && *(ushort*)(b + 6) != c && *(ushort*)(b += 8) != c && *(ushort*)(b + 2) != c && *(ushort*)(b + 4) != c && *(ushort*)(b + 6) != c)
            {
                b += 8;
                continue;
            }
            return true;
        }

        // Bytes left below sixteen are scanned two chars, four bytes, at a time.
        for (uint num = (uint)((byteCount & 0xFu) >>> 2); num > 0; num--)
        {
            if (*(ushort*)b != c && *(ushort*)(b + 2) != c)
            {
                b += 4;
                continue;
            }
            return true;
        }

        // A remainder of two bytes is one more char. In every loop, the first match found returns
        // true at once.
        if ((byteCount & 3u) != 0 && *(ushort*)b == c)
        {
            return true;
        }
        return false;
    }
}
