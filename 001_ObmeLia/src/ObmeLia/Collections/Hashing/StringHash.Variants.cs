namespace ObmeLia.Collections.Hashing;

using System.Runtime.CompilerServices;

/// <summary>
/// The string forms of the hashes. IgnoreCase hashes the text mapped to upper case as ordinal
/// ignore-case comparison maps it, so texts equal under that comparison hash alike. Fat64 runs the
/// same two interleaved lanes in 64 bits and combines them with Hash64Factor; Fat32 folds that
/// result to 32 bits. A null text hashes as an empty one.
/// </summary>
public static partial class StringHash
{
    [SkipLocalsInit]
    public static unsafe uint ComputeHash(uint maxLength, char* buffer, uint charCount)
    {
        // Both lanes start from Seed, so an empty text gives Factor * Seed + Seed, the same value
        // ComputeHashReverse returns for it.
        uint hash0, hash1 = Seed; hash0 = hash1;

        if (maxLength > charCount)
        {
            maxLength = charCount;
        }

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

    /// <summary>
    /// The 64-bit lane form: from the start or, with reverse, over the last maxLength chars from
    /// the end; seeded with Seed or, with withLength, with the full length.
    /// </summary>
    [SkipLocalsInit]
    private static unsafe ulong ComputeHashFat64(uint maxLength, char* buffer, uint charCount, bool reverse, bool withLength)
    {
        if (withLength && charCount == 0)
        {
            return 0;
        }

        ulong hash0, hash1 = withLength ? charCount : Seed; hash0 = hash1;

        if (maxLength >= charCount)
        {
            maxLength = charCount;
        }
        else if (reverse)
        {
            buffer += charCount - maxLength;
        }

        for (uint i = 0; i < maxLength; i++)
        {
            hash0 = ((hash0 << Shift) + hash0) ^ (reverse ? buffer[maxLength - 1 - i] : buffer[i]);

            if (++i == maxLength)
            {
                break;
            }

            hash1 = ((hash1 << Shift) + hash1) ^ (reverse ? buffer[maxLength - 1 - i] : buffer[i]);
        }

        return (Hash64Factor * hash1) + hash0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint Fold(ulong hash) => (uint)(hash >> 32) ^ (uint)hash;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static uint Length(string value) => value is null ? 0u : (uint)value.Length;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe uint ComputeHash(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHash(maxLength, buffer, Length(value));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe uint ComputeHashReverse(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashReverse(maxLength, buffer, Length(value));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe uint ComputeHashWithLength(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashWithLength(maxLength, buffer, Length(value));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe uint ComputeHashReverseWithLength(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashReverseWithLength(maxLength, buffer, Length(value));
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashIgnoreCase(uint maxLength, string value) => ComputeHash(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseIgnoreCase(uint maxLength, string value) => ComputeHashReverse(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashWithLengthIgnoreCase(uint maxLength, string value) => ComputeHashWithLength(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseWithLengthIgnoreCase(uint maxLength, string value) => ComputeHashReverseWithLength(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe ulong ComputeHashFat64(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashFat64(maxLength, buffer, Length(value), false, false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe ulong ComputeHashReverseFat64(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashFat64(maxLength, buffer, Length(value), true, false);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe ulong ComputeHashWithLengthFat64(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashFat64(maxLength, buffer, Length(value), false, true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static unsafe ulong ComputeHashReverseWithLengthFat64(uint maxLength, string value)
    {
        fixed (char* buffer = value) return ComputeHashFat64(maxLength, buffer, Length(value), true, true);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong ComputeHashIgnoreCaseFat64(uint maxLength, string value) => ComputeHashFat64(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong ComputeHashReverseIgnoreCaseFat64(uint maxLength, string value) => ComputeHashReverseFat64(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong ComputeHashWithLengthIgnoreCaseFat64(uint maxLength, string value) => ComputeHashWithLengthFat64(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ulong ComputeHashReverseWithLengthIgnoreCaseFat64(uint maxLength, string value) => ComputeHashReverseWithLengthFat64(maxLength, value?.ToUpperInvariant());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashFat32(uint maxLength, string value) => Fold(ComputeHashFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashIgnoreCaseFat32(uint maxLength, string value) => Fold(ComputeHashIgnoreCaseFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseFat32(uint maxLength, string value) => Fold(ComputeHashReverseFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseIgnoreCaseFat32(uint maxLength, string value) => Fold(ComputeHashReverseIgnoreCaseFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashWithLengthFat32(uint maxLength, string value) => Fold(ComputeHashWithLengthFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashWithLengthIgnoreCaseFat32(uint maxLength, string value) => Fold(ComputeHashWithLengthIgnoreCaseFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseWithLengthFat32(uint maxLength, string value) => Fold(ComputeHashReverseWithLengthFat64(maxLength, value));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static uint ComputeHashReverseWithLengthIgnoreCaseFat32(uint maxLength, string value) => Fold(ComputeHashReverseWithLengthIgnoreCaseFat64(maxLength, value));
}
