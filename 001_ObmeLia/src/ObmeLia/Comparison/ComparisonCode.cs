using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison
{
    /// <summary>Defines the standard comparison result values and helpers to normalize and negate comparison results.</summary>
    public static class ComparisonCode
    {
        #region Constants
        /// <summary>The first value is less than the second one.</summary>
        [CLSCompliant(false)]
        public const sbyte LT = -1;
        /// <summary>The first value is less than the second one.</summary>
        [CLSCompliant(false)]
        public const sbyte LessThan = -1;
        /// <summary>The first value is less than the second one.</summary>
        public const short LessThanValue = -1;

        /// <summary>Both values are equal.</summary>
        [CLSCompliant(false)]
        public const sbyte EQ = 0;
        /// <summary>Both values are equal.</summary>
        [CLSCompliant(false)]
        public const sbyte EqualTo = 0;
        /// <summary>Both values are equal.</summary>
        public const short EqualToValue = 0;

        /// <summary>The first value is greater than the second one.</summary>
        [CLSCompliant(false)]
        public const sbyte GT = 1;
        /// <summary>The first value is greater than the second one.</summary>
        [CLSCompliant(false)]
        public const sbyte GreaterThan = 1;
        /// <summary>The first value is greater than the second one.</summary>
        public const short GreaterThanValue = 1;
        #endregion Constants

        #region Normalize
        /// <summary>Maps a comparison result to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Normalize(int comparison)
        {
            // The arithmetic shift smears the sign bit, so a negative input gives -1 | 1 = -1 and
            // a positive one gives 0 | 1 = 1. For example, -42 gives -1 and 7 gives 1. Zero needs
            // the explicit test because 0 | 1 would be 1.
            return comparison == 0 ? 0 : (comparison >> 31) | 1;
        }

        /// <summary>Maps a comparison result to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static sbyte Normalize(sbyte comparison)
        {
            // The sbyte is widened to int, and shifting by 7 still yields 0 or -1. For example,
            // -128 gives -1.
            return comparison == 0 ? (sbyte)0 : (sbyte)((comparison >> 7) | 1);
        }

        /// <summary>Maps a comparison result to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short Normalize(short comparison)
        {
            // The short is widened to int, and shifting by 15 yields 0 or -1 from its sign.
            return comparison == 0 ? (short)0 : (short)((comparison >> 15) | 1);
        }

        /// <summary>Maps a comparison result to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long Normalize(long comparison)
        {
            // This uses the same sign trick on 64 bits, so a long difference of any size maps to
            // -1 or 1 without truncation.
            return comparison == 0L ? 0L : (comparison >> 63) | 1L;
        }
        #endregion Normalize

        #region NegateAndNormalize
        /// <summary>Reverses a comparison result and maps it to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int NegateAndNormalize(int comparison)
        {
            // Inverting the sign mask swaps the results: a negative input gives ~(-1) | 1 = 1, and
            // a positive one gives ~0 | 1 = -1. No negation happens, so int.MinValue maps to 1.
            return comparison == 0 ? 0 : ~(comparison >> 31) | 1;
        }

        /// <summary>Reverses a comparison result and maps it to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static sbyte NegateAndNormalize(sbyte comparison)
        {
            // The sbyte is widened to int, so sbyte.MinValue maps to 1 and every positive value
            // maps to -1.
            return comparison == 0 ? (sbyte)0 : (sbyte)(~(comparison >> 7) | 1);
        }

        /// <summary>Reverses a comparison result and maps it to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short NegateAndNormalize(short comparison)
        {
            // The short is widened to int, so short.MinValue maps to 1 and every positive value
            // maps to -1.
            return comparison == 0 ? (short)0 : (short)(~(comparison >> 15) | 1);
        }

        /// <summary>Reverses a comparison result and maps it to -1, 0 or 1.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long NegateAndNormalize(long comparison)
        {
            // No negation happens, so long.MinValue maps to 1.
            return comparison == 0L ? 0L : ~(comparison >> 63) | 1L;
        }
        #endregion NegateAndNormalize

        #region Negate
        /// <summary>Reverses a comparison result.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Negate(int comparison) => -comparison;

        /// <summary>Reverses a comparison result.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static sbyte Negate(sbyte comparison) => (sbyte)-comparison;

        /// <summary>Reverses a comparison result.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short Negate(short comparison) => (short)-comparison;

        /// <summary>Reverses a comparison result.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long Negate(long comparison) => -comparison;
        #endregion Negate
    }
}
