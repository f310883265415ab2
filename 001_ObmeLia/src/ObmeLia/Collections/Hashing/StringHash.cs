/*
 * Computes 32-bit string hashes in several variants and pairs a precomputed hash with its string
 * for hash-first sorting and lookup. The flag-taking entry points mask the requested
 * StringHashFlags and dispatch to one specialised routine per combination, so callers choose
 * direction, length seeding, case handling and width at run time. The pointer-based routines run
 * two interleaved lanes, each multiplying by 33 and xoring in a character, and merge them as
 * Factor * hash1 + hash0 over at most maxLength characters. StringCaseComparer orders StringCase
 * pairs by stored hash before falling back to a string comparer, while its equality looks only at
 * the text.
 */
namespace ObmeLia.Collections.Hashing;

#pragma warning disable CA1051



#pragma warning disable IDE0063


using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

#nullable enable

[CLSCompliant(false)]
public static partial class StringHash
{
    #region Hashing

    /// <summary>
    /// Seed starts both lanes in the variants that are not length-seeded; the lane step (h &lt;&lt;
    /// Shift) + h multiplies by 33 when Shift is 5.
    /// </summary>
    public const uint Seed = 0x1505;
    public const uint Factor = 0x5D588B65;
    public const ulong Factor64 = 0x1FFFFFFFFFFFFFFFUL;
    public const byte Shift = 5;

    public const ulong Hash64Factor = 0x2000000009;

    /// <summary>
    /// Masking with All drops bits outside the defined flags before the switch; any masked value
    /// not matched by a listed arm, which the trailing note gives as all four flags, lands in the
    /// last arm.
    /// </summary>
    public static uint ComputeHash(uint maxLength, string value, StringHashFlags flags) =>
        (StringHashFlags.All & flags) switch
        {
            StringHashFlags.None => ComputeHash(maxLength, value),
            StringHashFlags.Fat32 => ComputeHashFat32(maxLength, value),
            StringHashFlags.Reverse => ComputeHashReverse(maxLength, value),
            StringHashFlags.WithLength => ComputeHashWithLength(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.WithLength => ComputeHashReverseWithLength(maxLength, value),
            StringHashFlags.IgnoreCase => ComputeHashIgnoreCase(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.IgnoreCase => ComputeHashReverseIgnoreCase(maxLength, value),
            StringHashFlags.WithLength | StringHashFlags.IgnoreCase => ComputeHashWithLengthIgnoreCase(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.WithLength | StringHashFlags.IgnoreCase => ComputeHashReverseWithLengthIgnoreCase(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.Fat32 => ComputeHashReverseFat32(maxLength, value),
            StringHashFlags.WithLength | StringHashFlags.Fat32 => ComputeHashWithLengthFat32(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.WithLength | StringHashFlags.Fat32 => ComputeHashReverseWithLengthFat32(maxLength, value),
            StringHashFlags.IgnoreCase | StringHashFlags.Fat32 => ComputeHashIgnoreCaseFat32(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.IgnoreCase | StringHashFlags.Fat32 => ComputeHashReverseIgnoreCaseFat32(maxLength, value),
            StringHashFlags.WithLength | StringHashFlags.IgnoreCase | StringHashFlags.Fat32 => ComputeHashWithLengthIgnoreCaseFat32(maxLength, value),
            _ /* Reverse | WithLength | IgnoreCase | Fat32 */ => ComputeHashReverseWithLengthIgnoreCaseFat32(maxLength, value),
        };

    /// <summary>
    /// The mask keeps only Reverse, WithLength and IgnoreCase, so Fat32 or any other bit does not
    /// change the result; the seven listed arms plus the default cover all eight combinations of
    /// those three.
    /// </summary>
    public static ulong ComputeHashFat64(uint maxLength, string value, StringHashFlags flags) =>
        ((StringHashFlags.Reverse | StringHashFlags.WithLength | StringHashFlags.IgnoreCase) & flags) switch
        {
            StringHashFlags.None => ComputeHashFat64(maxLength, value),
            StringHashFlags.Reverse => ComputeHashReverseFat64(maxLength, value),
            StringHashFlags.WithLength => ComputeHashWithLengthFat64(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.WithLength => ComputeHashReverseWithLengthFat64(maxLength, value),
            StringHashFlags.IgnoreCase => ComputeHashIgnoreCaseFat64(maxLength, value),
            StringHashFlags.Reverse | StringHashFlags.IgnoreCase => ComputeHashReverseIgnoreCaseFat64(maxLength, value),
            StringHashFlags.WithLength | StringHashFlags.IgnoreCase => ComputeHashWithLengthIgnoreCaseFat64(maxLength, value),
            _ /* Reverse | WithLength | IgnoreCase */ => ComputeHashReverseWithLengthIgnoreCaseFat64(maxLength, value),
        };
    #endregion

    #region Hashing

    [SkipLocalsInit]
    public static unsafe uint ComputeHashReverse(uint maxLength, char* buffer, uint charCount)
    {
        if (charCount == 0)
        {
            // An empty buffer returns the empty-text hash, the value the combine step below
            // gives when both lanes stay at Seed.
            return unchecked((Factor * Seed) + Seed);
        }

        // Truncation keeps the tail: with charCount 10 and maxLength 4 the buffer moves forward 6,
        // so characters 6 to 9 are hashed.
        if (maxLength >= charCount)
        {
            maxLength = charCount;
        }
        else
        {
            buffer += charCount - maxLength;
        }

        char ch;
        uint hash0, hash1 = Seed; hash0 = hash1;

        // Walks backwards two characters per pass, the last character feeding hash0 and the one
        // before it hash1. For "abc", hash0 takes 'c' then 'a' and hash1 takes 'b'; an odd count
        // ends at the break below, an even count when maxLength reaches 0.
        while (maxLength > 0)
        {
            ch = *(buffer + (maxLength - 1)); hash0 = ((hash0 << Shift) + hash0) ^ ch;

            // Stops before maxLength - 2 would wrap below zero as an unsigned value.
            if (maxLength <= 1)
            {
                break;
            }

            ch = *(buffer + (maxLength = maxLength - 2)); hash1 = ((hash1 << Shift) + hash1) ^ ch;
        }

        // Weighting hash1 by Factor keeps the two lanes from being interchangeable.
        return (Factor * hash1) + hash0;
    }

    [SkipLocalsInit]
    public static unsafe uint ComputeHashWithLength(uint maxLength, char* buffer, uint charCount)
    {
        // Unlike ComputeHashReverse, an empty buffer gives 0 here rather than the combined Seed
        // value.
        if (charCount == 0)
        {
            return 0;
        }

        // Both lanes start from the full charCount, not the clamped maxLength, so strings that
        // share their first maxLength characters but differ in length still hash differently.
        uint hash0, hash1 = checked(charCount); hash0 = hash1;

        // Truncation keeps the head: no buffer offset is applied, so only the first maxLength
        // characters are read.
        if (maxLength > hash1)
        {
            maxLength = hash1;
        }

        // Forward two-lane walk: even indices feed hash0 and odd indices hash1, and the pointer
        // advances by 2 each full pass. For "abc", hash0 takes 'a' and 'c' and hash1 takes 'b'.
        while (maxLength > 0)
        {
            hash0 = ((hash0 << Shift) + hash0) ^ *buffer;

            if (maxLength <= 1)
            {
                break;
            }

            hash1 = ((hash1 << Shift) + hash1) ^ *(buffer + 1); buffer += 2; maxLength -= 2;
        }

        return (Factor * hash1) + hash0;
    }

    [SkipLocalsInit]
    public static unsafe uint ComputeHashReverseWithLength(uint maxLength, char* buffer, uint charCount)
    {
        if (charCount == 0)
        {
            return 0;
        }

        char ch;
        // Combines the two routines above: lanes are seeded with the full charCount as in
        // ComputeHashWithLength, while truncation to the last maxLength characters and the
        // backward walk follow ComputeHashReverse.
        uint hash0, hash1 = checked(charCount);

        if (maxLength >= hash1)
        {
            maxLength = hash1;
        }
        else
        {
            buffer += hash1 - maxLength;
        }

        hash0 = hash1;

        while (maxLength > 0)
        {
            ch = *(buffer + (maxLength - 1)); hash0 = ((hash0 << Shift) + hash0) ^ ch;

            if (maxLength <= 1)
            {
                break;
            }

            ch = *(buffer + (maxLength = maxLength - 2)); hash1 = ((hash1 << Shift) + hash1) ^ ch;
        }

        return (Factor * hash1) + hash0;
    }

    /// <summary>
    /// These bool overloads only choose between the case-sensitive and ignore-case variants of the
    /// same direction and length mode.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHash(uint maxLength, string value, bool ignoreCase) => ignoreCase ? ComputeHashIgnoreCase(maxLength, value) : ComputeHash(maxLength, value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverse(uint maxLength, string value, bool ignoreCase) => ignoreCase ? ComputeHashReverseIgnoreCase(maxLength, value) : ComputeHashReverse(maxLength, value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashWithLength(uint maxLength, string value, bool ignoreCase) => ignoreCase ? ComputeHashWithLengthIgnoreCase(maxLength, value) : ComputeHashWithLength(maxLength, value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseWithLength(uint maxLength, string value, bool ignoreCase) => ignoreCase ? ComputeHashReverseWithLengthIgnoreCase(maxLength, value) : ComputeHashReverseWithLength(maxLength, value);
    #endregion
}

/// <summary>
/// Holds a caller-supplied hash beside its string; nothing here checks that Hash matches Value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]

[CLSCompliant(false)]
public struct StringCase
{
    public uint Hash;
    public string Value;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StringCase(uint hash, string value)
    {
        this.Hash = hash;
        this.Value = value;
    }
}

sealed partial class StringCaseComparer : IComparer<StringCase>, IEqualityComparer<StringCase>, System.Collections.IComparer, System.Collections.IEqualityComparer
{
    public static readonly StringCaseComparer Ordinal = new(ObmeLia.Comparison.StringComparer2.Ordinal);
    public static readonly StringCaseComparer OrdinalIgnoreCase = new(ObmeLia.Comparison.StringComparer2.OrdinalIgnoreCase);

    readonly StringComparer comparer;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public StringCaseComparer(StringComparer comparer)
    {
        // A null comparer falls back to StringComparer2.Ordinal.
        this.comparer = comparer ?? ObmeLia.Comparison.StringComparer2.Ordinal;
    }

    public StringComparer Comparer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => comparer;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static StringCaseComparer GetOrdinalComparer(bool ignoreCase) => !ignoreCase ? Ordinal : OrdinalIgnoreCase;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Compare(StringCase value, StringCase comparand) => Compare(in value, in comparand);

    /// <summary>
    /// Orders by stored hash first, so the resulting order follows hash values rather than text;
    /// the string comparer runs only on a hash tie. A hash difference returns ±2 and a text
    /// difference ±1, so callers can tell which one decided.
    /// </summary>
    [SkipLocalsInit]
    public int Compare(in StringCase value, in StringCase comparand)
    {
        uint hash1 = value.Hash, hash2 = comparand.Hash;

        if (hash1 != hash2)
        {
            if (hash1 > hash2)
            {
                return 2;
            }

            return -2;
        }
        else
        {
            int result = comparer.Compare(value.Value, comparand.Value);

            if (result != 0)
            {
                // Normalises any nonzero result to ±1. The arithmetic shift yields -1 for
                // negatives and 0 for positives, and OR 1 turns these into -1 and 1, so -7 gives
                // -1 and 5 gives 1.
                return ((result >> 31) | 1);
            }
            else
            {
                return 0;
            }
        }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(StringCase value, StringCase comparand) => Equals(in value, in comparand);

    /// <summary>
    /// Equality ignores Hash while GetHashCode below uses only Hash. Hashed lookups therefore stay
    /// consistent only if every pair whose Value the comparer calls equal carries the same Hash.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(in StringCase value, in StringCase comparand) => comparer.Equals(value.Value, comparand.Value);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetHashCode(StringCase value) => GetHashCode(in value);

    /// <summary>
    /// Reinterprets the uint bits as int, so stored hashes above int.MaxValue come out negative.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int GetHashCode(in StringCase value) => (int)value.Hash;

    /// <summary>
    /// Two comparers are equal only when they wrap the very same StringComparer instance.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object? o) => (o is StringCaseComparer comparer) && ReferenceEquals(this.comparer, comparer.comparer);

    /// <summary>
    /// Mixes the type name's hash, scaled by a constant, with the wrapped comparer's hash;
    /// multiplication binds tighter than ^.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override int GetHashCode() => GetType().Name.GetHashCode() * unchecked((int)0x60000005) ^ this.comparer.GetHashCode();
}
