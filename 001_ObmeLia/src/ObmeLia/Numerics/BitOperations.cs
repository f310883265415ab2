/*
 * Computes bit lengths, leading and trailing zero counts, integer base-2 logarithms, rounding up
 * to a power of two, set-bit counts and rotations, using only shifts, masks and a lookup table.
 * The log-based members reduce to Log2SoftwareFallback, which smears the highest set bit downward
 * and passes the result to a de Bruijn table lookup. Wider types are split into 32-bit halves.
 * Narrower and signed types reuse the unsigned overloads by casting. The nuint overloads choose
 * the 32- or 64-bit path from Environment.Is64BitProcess.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Intrinsics.X86;
using System.Runtime.Intrinsics.Arm;
using System.Runtime.Intrinsics.Wasm;
using System.Runtime.InteropServices;

namespace ObmeLia.Numerics {
    public static partial class BitOperations {
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public static int BitLength(byte value) {
            // Casting to sbyte makes values of 128 and up negative, so this branch takes only 3 to
            // 127; for 5 the smear gives 7, Log2 gives 2, and the length is 3.
            if ((sbyte)value >= 3)
                return (int)Log2SoftwareFallback(value) + 1;

            // Inputs 0, 1 and 2 are their own bit lengths, and any value with the top bit set
            // needs all 8 bits.
            return ((sbyte)value >= 0) ? value : 8;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint BitLength(ushort value) {
            // Same split at 16 bits: 3 to 32767 go through Log2, 0 to 2 return themselves, and
            // values with bit 15 set return 16.
            if ((short)value >= 3)
                return Log2SoftwareFallback(value) + 1;

            return ((short)value >= 0) ? value : 16u;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint BitLength(uint value) {
            // Same split at 32 bits: 3 to int.MaxValue go through Log2, 0 to 2 return themselves,
            // and values with bit 31 set return 32.
            if ((int)value >= 3)
                return Log2SoftwareFallback(value) + 1;

            return ((int)value >= 0) ? value : 32u;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint BitLength(ulong value) {
            // A nonzero upper half decides the length; for 2^32 the upper half is 1, giving 1 + 32
            // = 33.
            uint upper = (uint)(value >> 32);
            return upper == 0 ? BitLength((uint)value) : BitLength(upper) + 32u;
        }

        /// <summary>
        /// Signed overloads reinterpret the bits as unsigned, so any negative input reports the
        /// full width, such as 32 for an int of -1.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint BitLength(sbyte value) => (uint)BitLength((byte)value);
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public static int BitLength(short value) => (int)BitLength((ushort)value);
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public static int BitLength(int value) => (int)BitLength((uint)value);
        [MethodImplAttribute(MethodImplOptions.AggressiveInlining)]
        public static int BitLength(long value) => (int)BitLength((ulong)value);


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint LeadingZeroCount(uint value) {
            // XOR with 31 equals 31 minus the Log2 here because Log2 is at most 31; for 5, 2 ^ 31
            // = 29.
            if ((int)value >= 3)
                return Log2SoftwareFallback(value) ^ 31u;

            // Inputs 0, 1 and 2 give 32, 31 and 30 directly, and a set top bit means no leading
            // zeros.
            return ((int)value >= 0) ? 32u - value : 0;
        }

        /// <summary>
        /// Each OR-shift copies the highest set bit into every lower position, so after shifts of
        /// 1, 2, 4, 8 and 16 the value is 2^(k+1) - 1 for highest bit k. An input of 0 stays 0 and
        /// yields the table's first entry.
        /// </summary>
        internal static uint Log2SoftwareFallback(uint value) {
            uint lookup = value >> 1 | value;
            lookup |= lookup >> 2;
            lookup |= lookup >> 4;
            lookup |= lookup >> 8;
            return Log2SoftwareFallback_DeBruijn(lookup >> 16 | lookup);
        }

        /// <summary>
        /// Log2 of a value whose bits below its highest set bit are all set, by a de Bruijn
        /// multiply that leaves a distinct index in the top five bits for each of the 32 cases.
        /// </summary>
        private static uint Log2SoftwareFallback_DeBruijn(uint lookup) => Log2DeBruijn[(int)((lookup * 0x07C4ACDDu) >> 27)];

        /// <summary>
        /// Indexed by the top five bits of a 32-bit product, so every index falls in 0 to 31 and
        /// stays within the 32 entries.
        /// </summary>
        private static ReadOnlySpan<byte> Log2DeBruijn => [0, 9, 1, 10, 13, 21, 2, 29, 11, 14, 16, 18, 22, 25, 3, 30, 8, 12, 20, 28, 15, 17, 24, 7, 19, 27, 23, 6, 26, 5, 4, 31];

        /// <summary>
        /// Smearing stops at a shift of 8 because a 16-bit input needs only four smears to reach
        /// every lower bit; Log2(ushort) passes value | 1, so 0 is handled as 1.
        /// </summary>
        private static uint Log2SoftwareFallbackU2(uint value) {
            uint lookup = value >> 1 | value;
            lookup |= lookup >> 2;
            lookup |= lookup >> 4;
            return Log2SoftwareFallback_DeBruijn(lookup >> 8 | lookup);
        }

        /// <summary>
        /// Three smears cover every lower bit of an 8-bit input.
        /// </summary>
        private static uint Log2SoftwareFallbackU1(uint value) {
            uint lookup = value >> 1 | value;
            lookup |= lookup >> 2;
            return Log2SoftwareFallback_DeBruijn(lookup >> 4 | lookup);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint LeadingZeroCount(ulong value) {
            uint upper = (uint)(value >> 32);
            // An empty upper half adds 32 to the lower half's count, so 0 gives 64.
            return upper == 0 ? LeadingZeroCount((uint)value) + 32u : LeadingZeroCount(upper);
        }

        /// <summary>
        /// value &amp; -value keeps only the lowest set bit, whose Log2 is the count; 0 gives 32.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint TrailingZeroCount(uint value) => value == 0 ? 32u : Log2SoftwareFallback(value & (uint)-(int)value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint TrailingZeroCount(ulong value) {
            // Zeros are counted from the lower half first; when it is 0, the upper half's count is
            // offset by 32, so 0 gives 64 and 2^40 gives 8 + 32 = 40.
            uint lower = (uint)value;
            return lower == 0 ? TrailingZeroCount((uint)(value >> 32)) + 32u : TrailingZeroCount(lower);
        }

        /// <summary>
        /// The width of nuint follows the process bitness at run time.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint LeadingZeroCount(nuint value) => Environment.Is64BitProcess ? LeadingZeroCount((ulong)value) : LeadingZeroCount((uint)value);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint TrailingZeroCount(nuint value) => Environment.Is64BitProcess ? TrailingZeroCount((ulong)value) : TrailingZeroCount((uint)value);

        /// <summary>
        /// Negative ints count the trailing zeros of their two's-complement bits, so -8 gives 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int TrailingZeroCount(int value) => (int)TrailingZeroCount((uint)value);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int TrailingZeroCount(long value) => (int)TrailingZeroCount((ulong)value);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int TrailingZeroCount(nint value) => (int)TrailingZeroCount((nuint)value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint RoundUpToPowerOf2(uint value) {
            // Decrementing first keeps exact powers unchanged: 8 becomes 7, smears to 7 and
            // returns 8, while 5 becomes 4, smears to 7 and also returns 8. An input of 0 wraps to
            // all ones and returns 0, as does any input above 2^31.
            value--;
            value |= value >> 1;
            value |= value >> 2;
            value |= value >> 4;
            value |= value >> 8;
            value |= value >> 16;
            return value + 1u;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte RoundUpToPowerOf2(byte value) {
            // The arithmetic runs in int, so 0 becomes -1, smears to -1 and returns 0; inputs
            // above 128 produce 256, which the byte cast truncates to 0.
            int result = value - 1;
            result |= result >> 1;
            result |= result >> 2;

            return (byte)((result | result >> 4) + 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static ushort RoundUpToPowerOf2(ushort value) {
            // Same as the byte overload at 16 bits: 0 and inputs above 32768 return 0 after the
            // cast.
            int result = value - 1;
            result |= result >> 1;
            result |= result >> 2;
            result |= result >> 4;
            return (ushort)((result | result >> 8) + 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static ulong RoundUpToPowerOf2(ulong value) {
            // The 64-bit version needs the extra 32-bit shift; 0 and inputs above 2^63 wrap to 0.
            value--;
            value |= value >> 1;
            value |= value >> 2;
            value |= value >> 4;
            value |= value >> 8;
            value |= value >> 16;
            value |= value >> 32;
            return value + 1ul;

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static nuint RoundUpToPowerOf2(nuint value) => Environment.Is64BitProcess ? (nuint)RoundUpToPowerOf2((ulong)value) : RoundUpToPowerOf2((uint)value);

        /// <summary>
        /// ORing in 1 makes Log2(0) return 0, the same as Log2(1). No other result changes, because
        /// bit 0 never lies above the highest set bit.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint Log2(uint value) => Log2SoftwareFallback(value | 1u);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint Log2(ushort value) => Log2SoftwareFallbackU2(value | 1u);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint Log2(byte value) => Log2SoftwareFallbackU1(value | 1u);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint Log2(ulong value) {
            uint upper = (uint)(value >> 32);
            // OR with 32 adds 32 because the upper half's Log2 is at most 31; for 2^40 the upper
            // half is 256, giving 8 | 32 = 40.
            return upper == 0 ? Log2SoftwareFallback((uint)value | 1u) : Log2SoftwareFallback(upper | 1u) | 32u;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint Log2(nuint value) => Environment.Is64BitProcess ? Log2((ulong)value) : Log2SoftwareFallback((uint)value | 1u);

        [CLSCompliantAttribute(false)]
        public static uint PopCount(uint value) {
            // SWAR count: first each 2-bit pair holds its own count, then each nibble, then each
            // byte. Multiplying by a one in every byte sums all bytes into the top byte, which the
            // shift by 24 extracts; for 0xF0 the result is 4.
            value -= (value >> 1) & 0x55555555u;
            value = (value & 0x33333333u) + ((value >> 2) & 0x33333333u);
            return (((value + (value >> 4)) & 0x0f0f0f0fu) * 0x01010101u) >> 24;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint PopCount(ulong value) => Environment.Is64BitProcess ? PopCountX64(value) : PopCount((uint)(value >> 32)) + PopCount((uint)value);

        /// <summary>
        /// Same steps at 64 bits, with the byte sums gathered in the top byte and shifted down by
        /// 56.
        /// </summary>
        private static uint PopCountX64(ulong value) {
            value -= (value >> 1) & 0x5555_5555_5555_5555u;
            value = (value & 0x3333_3333_3333_3333u) + ((value >> 2) & 0x3333_3333_3333_3333u);
            return (uint)((((value + (value >> 4)) & 0xf0f_0f0f_0f0f_0f0fu) * 0x101_0101_0101_0101u) >> 56);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint PopCount(nuint value) => Environment.Is64BitProcess ? PopCountX64(value) : PopCount((uint)value);

        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint RotateLeft(uint value, int offset) => (value << offset) | (value >> (32 - offset));

        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static uint RotateRight(uint value, int offset) => (value >> offset) | (value << (32 - offset));

        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static ulong RotateLeft(ulong value, int offset) => (value << offset) | (value >> (64 - offset));

        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static ulong RotateRight(ulong value, int offset) => (value >> offset) | (value << (64 - offset));

        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static nuint RotateRight(nuint value, int offset) => Environment.Is64BitProcess ? (nuint)RotateRight((ulong)value, offset) : RotateRight((uint)value, offset);

        /// <summary>
        /// The signed input is reinterpreted as raw bits, and the rotated result is returned as
        /// unsigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.ForwardRef | MethodImplOptions.AggressiveInlining)]
        [CLSCompliantAttribute(false)]
        public static nuint RotateRight(nint value, int offset) => Environment.Is64BitProcess ? (nuint)RotateRight((ulong)value, offset) : RotateRight((uint)value, offset);

        /// <summary>
        /// Repeats the rotation formulas as static members; its nuint overloads forward to the
        /// outer class's methods rather than to its own.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 32, Pack = 32)]
        private readonly struct Rotations {
            [CLSCompliantAttribute(false)]
            public static uint RotateLeft(uint value, int offset) => (value << offset) | (value >> (32 - offset));
            [CLSCompliantAttribute(false)]
            public static ulong RotateLeft(ulong value, int offset) => (value << offset) | (value >> (64 - offset));
            [CLSCompliantAttribute(false)]
            public static uint RotateRight(uint value, int offset) => (value >> offset) | (value << (32 - offset));
            [CLSCompliantAttribute(false)]
            public static ulong RotateRight(ulong value, int offset) => (value >> offset) | (value << (64 - offset));
            [CLSCompliantAttribute(false)]
            public static nuint RotateLeft(nuint value, int offset) => Environment.Is64BitProcess ? (nuint)BitOperations.RotateLeft((ulong)value, offset) : BitOperations.RotateLeft((uint)value, offset);
            [CLSCompliantAttribute(false)]
            public static nuint RotateRight(nuint value, int offset) => Environment.Is64BitProcess ? (nuint)BitOperations.RotateRight((ulong)value, offset) : BitOperations.RotateRight((uint)value, offset);
        }
    }
}
