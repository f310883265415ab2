/*
 * Ordinal string checks for equality, prefixes and case-insensitive ordering, built on the
 * runtime's span methods. The public overloads deal with nulls, reference identity and lengths,
 * then hand a ref to each string's first char plus a char count to the internal Equals,
 * EqualsIgnoreCase or casing compare helpers. Those helpers wrap the refs in read-only spans and
 * call the runtime's ordinal or OrdinalIgnoreCase comparison. The StartsWith overloads rely on
 * ReferenceEquals for the case where both strings are null, so the null and count checks below it
 * only run for two distinct references. CompareStringIgnoreCaseNonAscii reads the switches in
 * GlobalizationModeSettings to pick a casing path.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ObmeLia.Globalization
{
    /// <summary>Provides ordinal string equality, prefix and comparison helpers.</summary>
    internal static partial class Ordinal
    {
        private static readonly ushort[][] s_casingTable;

        #region Equals
        /// <summary>Determines whether two strings are ordinally equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals2(this string a, string b)
        {
            // Matching references, including two nulls, are equal without a scan. Otherwise both
            // strings must be non-null with the same length before the char-by-char compare, so a
            // null and an empty string are unequal.
            return ReferenceEquals(a, b)
                || (a is not null && b is not null && a.Length == b.Length
                    && Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)a.Length));
        }

        /// <summary>Determines whether the first <paramref name="count"/> characters of two strings are ordinally equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(string a, string b, uint count)
        {
            // The caller must ensure both strings hold at least count chars; no length is checked
            // here.
            return Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), count);
        }

        /// <summary>Determines whether the first <paramref name="count"/> characters of two strings are ordinally equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(string a, string b, int count)
        {
            // A negative count turns into a very large unsigned value when cast.
            return Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)count);
        }
        #endregion Equals

        #region StartsWithOrdinal
        /// <summary>Determines whether <paramref name="a"/> starts with <paramref name="b"/> (case-sensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinal(this string a, string b)
        {
            // Two nulls, or the same instance, fall through to true at the end.
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    return false;
                }

                // A null prefix is treated like an empty one and yields true.
                if (b is not null)
                {
                    uint count = (uint)b.Length;
                    if (count != 0)
                    {
                        // Checks the first char before the full scan so most mismatches are
                        // rejected cheaply. Example: a = "abc", b = "xb" fails here; a = "abc", b
                        // = "ab" passes and goes on to the two-char compare.
                        if ((uint)a.Length < count || PinnedStringX.GetPinnableReference(a) != PinnedStringX.GetPinnableReference(b))
                        {
                            return false;
                        }

                        // A one-char prefix is fully decided by the first-char test, so no further
                        // compare runs.
                        if (count != 1)
                        {
                            return Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), count);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>Determines whether <paramref name="a"/> starts with the first <paramref name="bCount"/> characters of <paramref name="b"/> (case-sensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinal(this string a, string b, int bCount)
        {
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    return false;
                }

                // Unlike the two-argument overload, a null b is rejected here, unless a is also
                // null and the reference check already returned true.
                if (b is null)
                {
                    Throw.ArgumentNullException(ThrowArg.b);
                }

                // A zero count means an empty prefix, which every non-null a starts with.
                if (bCount != 0)
                {
                    // bCount is not checked against b.Length. A negative bCount becomes a huge
                    // unsigned value, which is always larger than a.Length, so the result is
                    // false.
                    if ((uint)a.Length < (uint)bCount || PinnedStringX.GetPinnableReference(a) != PinnedStringX.GetPinnableReference(b))
                    {
                        return false;
                    }

                    if (bCount != 1)
                    {
                        return Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)bCount);
                    }
                }
            }

            return true;
        }

        /// <summary>Determines whether the first <paramref name="aCount"/> characters of <paramref name="a"/> start with the first <paramref name="bCount"/> characters of <paramref name="b"/> (case-sensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinal(this string a, int aCount, string b, int bCount)
        {
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    // Here a null a throws instead of returning false, because aCount must be
                    // checked against its length.
                    Throw.ArgumentNullException(ThrowArg.a);
                }

                // The unsigned compare also rejects a negative aCount, since it becomes larger
                // than any length.
                if ((uint)a.Length < (uint)aCount)
                {
                    Throw.ArgumentOutOfRangeException_Count(nameof(aCount));
                }

                // A null b or a zero bCount counts as an empty prefix and gives true.
                if (b is not null && bCount != 0)
                {
                    // The prefix length is checked against aCount, the usable part of a, not
                    // against a.Length.
                    if ((uint)aCount < (uint)bCount || PinnedStringX.GetPinnableReference(a) != PinnedStringX.GetPinnableReference(b))
                    {
                        return false;
                    }

                    if (bCount != 1)
                    {
                        return Equals(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)bCount);
                    }
                }
            }

            return true;
        }
        #endregion StartsWithOrdinal

        #region StartsWithOrdinalIgnoreCase
        /// <summary>Determines whether <paramref name="a"/> starts with <paramref name="b"/> (case-insensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinalIgnoreCase(this string a, string b)
        {
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    return false;
                }

                if (b is not null)
                {
                    uint count = (uint)b.Length;
                    if (count != 0)
                    {
                        // No first-char shortcut here: chars that differ only in case, such as 'A'
                        // and 'a', must still match, so the whole range goes to EqualsIgnoreCase.
                        if ((uint)a.Length < count)
                        {
                            return false;
                        }

                        // Compares only the first count chars of a, so "HelloWorld" starts with
                        // "hello".
                        return EqualsIgnoreCase(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), count);
                    }
                }
            }

            return true;
        }

        /// <summary>Determines whether <paramref name="a"/> starts with the first <paramref name="bCount"/> characters of <paramref name="b"/> (case-insensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinalIgnoreCase(this string a, string b, int bCount)
        {
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    return false;
                }

                if (b is null)
                {
                    Throw.ArgumentNullException(ThrowArg.b);
                }

                if (bCount != 0)
                {
                    // A negative bCount cast to uint exceeds any length and returns false.
                    if ((uint)a.Length < (uint)bCount)
                    {
                        return false;
                    }

                    return EqualsIgnoreCase(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)bCount);
                }
            }

            return true;
        }

        /// <summary>Determines whether the first <paramref name="aCount"/> characters of <paramref name="a"/> start with the first <paramref name="bCount"/> characters of <paramref name="b"/> (case-insensitive).</summary>
        [SkipLocalsInit]
        public static bool StartsWithOrdinalIgnoreCase(this string a, int aCount, string b, int bCount)
        {
            if (!ReferenceEquals(a, b))
            {
                if (a is null)
                {
                    Throw.ArgumentNullException(ThrowArg.a);
                }

                // A negative or too-large aCount throws before any chars are read.
                if ((uint)a.Length < (uint)aCount)
                {
                    Throw.ArgumentOutOfRangeException_Count(nameof(aCount));
                }

                if (b is not null && bCount != 0)
                {
                    // b must fit inside the first aCount chars of a, otherwise the result is
                    // false.
                    if ((uint)aCount < (uint)bCount)
                    {
                        return false;
                    }

                    return EqualsIgnoreCase(ref PinnedStringX.GetPinnableReference(a), ref PinnedStringX.GetPinnableReference(b), (uint)bCount);
                }
            }

            return true;
        }
        #endregion StartsWithOrdinalIgnoreCase

        #region Compare
        /// <summary>Compares two strings ordinally, ignoring case; <see langword="null"/> sorts first.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(string a, string b)
        {
            // Two nulls compare equal, and a single null sorts first.
            if (ReferenceEquals(a, b))
            {
                return 0;
            }

            if (a is null)
            {
                return -1;
            }

            if (b is null)
            {
                return 1;
            }

            // Goes straight to the span-based casing compare, without the globalization-mode
            // dispatch of CompareStringIgnoreCaseNonAscii.
            return OrdinalCasing_CompareStringIgnoreCase(ref PinnedStringX.GetPinnableReference(a), (uint)a.Length, ref PinnedStringX.GetPinnableReference(b), (uint)b.Length);
        }

        /// <summary>Compares two character ranges ignoring case, using the casing rules of the active globalization mode.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareStringIgnoreCaseNonAscii(ref char strA, uint charCountA, ref char strB, uint charCountB)
        {
            // Invariant mode is tested before UseNls, so it wins when both switches are set. All
            // three branches end in the same OrdinalIgnoreCase span comparison.
            if (GlobalizationModeSettings.Invariant)
            {
                return InvariantModeCasing_CompareStringIgnoreCase(ref strA, charCountA, ref strB, charCountB);
            }

            if (GlobalizationModeSettings.UseNls)
            {
                return CompareInfo_NlsCompareStringOrdinalIgnoreCase(ref strA, charCountA, ref strB, charCountB);
            }

            return OrdinalCasing_CompareStringIgnoreCase(ref strA, charCountA, ref strB, charCountB);
        }

        /// <summary>Compares two character ranges ordinally, ignoring case.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareStringIgnoreCase(ref char strA, uint charCountA, ref char strB, uint charCountB)
        {
            // Forwards unchanged, so callers get the same mode-based dispatch.
            return CompareStringIgnoreCaseNonAscii(ref strA, charCountA, ref strB, charCountB);
        }
        #endregion Compare

        #region Casing
        // The runtime's casing tables are internal; its public OrdinalIgnoreCase comparison applies
        // the casing of the active globalization mode itself.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int OrdinalCasing_CompareStringIgnoreCase(ref char strA, uint charCountA, ref char strB, uint charCountB)
        {
            // The uint counts are cast to int for the span length. Spans of different length are
            // still compared, so a shorter string that is a case-insensitive prefix of the longer
            // one orders before it.
            return MemoryMarshal.CreateReadOnlySpan(ref strA, (int)charCountA).CompareTo(MemoryMarshal.CreateReadOnlySpan(ref strB, (int)charCountB), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Delegates to the shared span comparison, since the runtime applies its own
        /// invariant-mode casing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int InvariantModeCasing_CompareStringIgnoreCase(ref char strA, uint charCountA, ref char strB, uint charCountB)
        {
            return OrdinalCasing_CompareStringIgnoreCase(ref strA, charCountA, ref strB, charCountB);
        }

        /// <summary>
        /// Delegates to the shared span comparison as well; only the name of the path differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int CompareInfo_NlsCompareStringOrdinalIgnoreCase(ref char strA, uint charCountA, ref char strB, uint charCountB)
        {
            return OrdinalCasing_CompareStringIgnoreCase(ref strA, charCountA, ref strB, charCountB);
        }

        /// <summary>Determines whether two ranges of <paramref name="count"/> characters are ordinally equal.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool Equals(ref char a, ref char b, uint count)
        {
            // SequenceEqual on char spans compares raw UTF-16 code units, so the result is case-
            // and culture-sensitive.
            return MemoryMarshal.CreateReadOnlySpan(ref a, (int)count).SequenceEqual(MemoryMarshal.CreateReadOnlySpan(ref b, (int)count));
        }

        /// <summary>Determines whether two ranges of <paramref name="count"/> characters are ordinally equal, ignoring case.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool EqualsIgnoreCase(ref char a, ref char b, uint count)
        {
            // Both spans have the same length, so a true result means every char matched under
            // OrdinalIgnoreCase.
            return MemoryMarshal.CreateReadOnlySpan(ref a, (int)count).Equals(MemoryMarshal.CreateReadOnlySpan(ref b, (int)count), StringComparison.OrdinalIgnoreCase);
        }
        #endregion Casing

        #region Helpers
        /// <summary>
        /// Conditional("DEBUG") makes the compiler drop every call to this method outside DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertCategoryCasingTableLevels(int level1BitCount, int level2BitCount, int level3BitCount)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint GetScalarFromUtf16SurrogatePair(uint highSurrogateCodePoint, uint lowSurrogateCodePoint)
        {
            // Folds the surrogate offsets and the 0x10000 base into one constant. Example: high
            // 0xD800 and low 0xDC00 give (0xD800 << 10) + 0xDC00 minus that constant, which is
            // 0x10000, the first supplementary scalar.
            return (highSurrogateCodePoint << 10) + lowSurrogateCodePoint - ((0xD800u << 10) + 0xDC00u - 0x10000u);
        }
        #endregion Helpers
    }
}
