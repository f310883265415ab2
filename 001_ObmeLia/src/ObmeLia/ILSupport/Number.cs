/*
 * Converts text to integers in bases 2, 10 and 16 and to floating-point numbers, reporting each
 * failure as a ParsingErrorCode instead of throwing, and turns those codes into English messages.
 * Each integer overload settles null, empty and one-character input itself, then dispatches by
 * base to the TryParseDec, TryParseHex or TryParseBin helpers. Those helpers pass through
 * TryParse32 or TryParse64 into TryParseInteger, which builds a 64-bit magnitude and range-checks
 * it for the target width. Byte, sbyte, ushort and short parse as 32-bit values and then narrow.
 * Real numbers go through the runtime's invariant-culture parser, with NaN and Infinity taken from
 * FormatFlags, and two bit routines align a 64-bit significand.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>Defines the numeric methods for primitives.</summary>
    internal static partial class Number
    {
        /// <summary>Parses <see cref="Double"/> from <paramref name="value"/>.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ParsingErrorCode TryParse(string value, out double result) => TryParse(value, out result, false);

        /// <summary>Normalizes <paramref name="src"/> to fit within <see cref="double"/>.</summary>
        [SkipLocalsInit]
        private static void Normalize(ref ulong src)
        {
            // rest collects the bits shifted out on the right: its top bit is the first dropped
            // bit (the half) and its lower bits act as a sticky record, so rounding can tell
            // below, exactly at, or above half.
            uint rest = default;

            ulong bits = src;
            // Acts only on a nonzero value whose highest set bit is not already bit 52, the
            // implicit-one position of a double's 53-bit significand; zero and values in [2^52,
            // 2^53) are left as they are.
            if (bits != 0 && bits >> 52 != 1)
            {
                // Below 2^52 the value shifts left in a binary search of 26, 13, 6, 3 and 2, then
                // 1 or 2, so the top bit lands on bit 52. Example: 1 moves to bit 26, 39, 45, 48,
                // 50 and finally, with bit 51 clear, shifts 2 to bit 52.
                if ((bits & 0xFFF0_0000_0000_0000) == 0)
                {
                    if ((bits & 0x000F_FFFF_FC00_0000) == 0)
                    {
                        bits <<= 26;
                    }

                    if ((bits & 0x000F_FF80_0000_0000) == 0)
                    {
                        bits <<= 13;
                    }

                    if ((bits & 0x000F_C000_0000_0000) == 0)
                    {
                        bits <<= 6;
                    }

                    if ((bits & 0x000E_0000_0000_0000) == 0)
                    {
                        bits <<= 3;
                    }

                    if ((bits & 0x000C_0000_0000_0000) == 0)
                    {
                        bits <<= 2;
                    }

                    // The last step covers both remaining cases: with bit 51 set one shift
                    // finishes, otherwise the top bit sits at bit 50 and needs two.
                    bits <<= ((bits & 0x0008_0000_0000_0000) == 0 ? 1 : 0) + 1;
                }
                else
                {
                    // At 2^53 or above the value shifts right by 6, 3, 1 and 1 to bring the top
                    // bit down to 52; a top bit at 63 moves to 57, 54, 53, 52. Each step parks the
                    // dropped bits at the top of rest.
                    if ((bits & 0xFC00_0000_0000_0000) != 0)
                    {
                        rest = ((uint)bits) << 26;
                        bits >>= 6;
                    }

                    if ((bits & 0x0380_0000_0000_0000) != 0)
                    {
                        // ORing in 1 when rest was nonzero keeps earlier dropped bits alive as a
                        // sticky bit after they are pushed out of the 32-bit word.
                        rest = ((uint)bits) << 29 | (uint)(rest != 0 ? 1 : 0);
                        bits >>= 3;
                    }

                    if ((bits & 0x0040_0000_0000_0000) != 0)
                    {
                        rest = ((uint)bits) << 31 | (uint)(rest != 0 ? 1 : 0);
                        bits >>= 1;
                    }

                    if ((bits & 0x0020_0000_0000_0000) != 0)
                    {
                        rest = ((uint)bits) << 31 | (uint)(rest != 0 ? 1 : 0);
                        bits >>= 1;
                    }

                    // Rounds to nearest with ties to even: rest's top bit set means at least half
                    // was dropped, and exactly 0x8000_0000 is a tie that bumps only an odd value.
                    if ((int)rest < 0)
                    {
                        if (rest != 0x8000_0000 || (bits & 1) != 0)
                        {
                            bits++;
                        }
                    }
                }

                src = bits;
            }
        }

        /// <summary>Normalizes <paramref name="src"/> to 64-bits, while also returning the original exponent.</summary>
        [SkipLocalsInit]
        private static int NormalizeTo64AndGetExponent(ref ulong src)
        {
            // Stays 0 for any input that skips the branch below.
            int exponent = default;

            ulong bits = src;
            // Only a value positive as a long enters, meaning nonzero with bit 63 clear; zero, or
            // a value with bit 63 already set, leaves src unchanged and returns 0.
            if ((long)bits > 0)
            {
                // Same leftward binary search as Normalize but aiming at bit 63; exponent starts
                // at 32 or 64, drops by each shift and ends as the input's bit length. Example: 1
                // shifts by 32, 16, 8, 4, 2, 1 while exponent goes 32, 16, 8, 4, 2, 1; 2^40 ends
                // at 41.
                if ((bits & 0xFFFF_FFFF_0000_0000) == 0)
                {
                    bits <<= 32;
                    exponent = 32;
                }
                else
                {
                    exponent = 64;
                }

                if ((bits & 0xFFFF_0000_0000_0000) == 0)
                {
                    bits <<= 16;
                    exponent -= 16;
                }

                if ((bits & 0xFF00_0000_0000_0000) == 0)
                {
                    bits <<= 8;
                    exponent -= 8;
                }

                if ((bits & 0xF000_0000_0000_0000) == 0)
                {
                    bits <<= 4;
                    exponent -= 4;
                }

                if ((bits & 0xC000_0000_0000_0000) == 0)
                {
                    bits <<= 2;
                    exponent -= 2;
                }

                // Final single step for when bit 62 is still the top bit.
                if ((long)bits >= 0)
                {
                    bits <<= 1;
                    exponent -= 1;
                }

                src = bits;
            }

            return exponent;
        }

        /// <summary>Gets the error message from a <see cref="ParsingErrorCode"/> code for a builtin integer <see cref="Type"/>, based on the <paramref name="byteSize"/> parameter.</summary>
        [SkipLocalsInit]
        public static string GetErrorMessageInt(this ParsingErrorCode code, sbyte byteSize = 0)
        {
            // v holds the type name plus the tail of its article, so "A" + v reads "An 8-bit ..."
            // for sizes ±1 and "A 16-bit ..." otherwise.
            string v;
            // byteSize is the size in bytes, negative for signed types, with 3 standing for char;
            // any other value, including the default 0, leaves v null and picks the generic
            // wording.
            switch (byteSize)
            {
                case 1: v = "n 8-bit unsigned integer"; break;
                case -1: v = "n 8-bit signed integer"; break;
                case 2: v = " 16-bit unsigned integer"; break;
                case -2: v = " 16-bit signed integer"; break;
                case 3: v = " Unicode character"; break;
                case 4: v = " 32-bit unsigned integer"; break;
                case -4: v = " 32-bit signed integer"; break;
                case 8: v = " 64-bit unsigned integer"; break;
                case -8: v = " 64-bit signed integer"; break;
                default: v = default; break;
            }

            // Five codes are mapped; any other, None included, throws the exception built by
            // Error.ArgumentOutOfRangeException_Enum. Example: Overflow with -4 gives "Value was
            // either too large or too small for a 32-bit signed integer."
            return code switch
            {
                ParsingErrorCode.NullOrEmpty => v == null ? "An integer expected." : "A" + v + " expected.",
                ParsingErrorCode.Format => v == null ? "Invalid integer format." : "Invalid format for a" + v + ".",
                ParsingErrorCode.Overflow => v == null ? "Value was either too large or too small." : "Value was either too large or too small for a" + v + ".",
                ParsingErrorCode.IntBase => v == null ? "Unsupported base for an integer." : "Unsupported base for a" + v + ".",
                ParsingErrorCode.IntNeg => v == null ? "Non-negative integer is required." : "Non-negative integer is required for a" + v + ".",
                _ => throw Error.ArgumentOutOfRangeException_Enum<ParsingErrorCode>(ThrowArg.code, code)
            };
        }

        /// <summary>Gets the error message from a <see cref="ParsingErrorCode"/> code for a builtin integer <see cref="Type"/>, based on the <paramref name="byteSize"/> parameter.</summary>
        [SkipLocalsInit]
        public static string GetErrorMessageInt(this ParsingErrorCode code, string name, sbyte byteSize = 0)
        {
            // Here v is the bare type name and the article is chosen from byteSize where needed,
            // because name may come first.
            string v;
            switch (byteSize)
            {
                case 1: v = "8-bit unsigned integer"; break;
                case -1: v = "8-bit signed integer"; break;
                case 2: v = "16-bit unsigned integer"; break;
                case -2: v = "16-bit signed integer"; break;
                case 3: v = "Unicode character"; break;
                case 4: v = "32-bit unsigned integer"; break;
                case -4: v = "32-bit signed integer"; break;
                case 8: v = "64-bit unsigned integer"; break;
                case -8: v = "64-bit signed integer"; break;
                default: v = default; break;
            }

            // With a name the type goes in parentheses: Format, name "count", byteSize -4 gives
            // "count (32-bit signed integer) is in an invalid format." IntBase and IntNeg ignore
            // name; other codes throw as in the overload above.
            return code switch
            {
                ParsingErrorCode.NullOrEmpty => name != null ? (v != null ? name + " (" + v + ") expected." : name + " expected.") : (v == null ? "Integer expected." : v + " expected."),
                ParsingErrorCode.Format => name != null ? (v != null ? name + " (" + v + ") is in an invalid format." : name + " is in an invalid format.") : (v == null ? "Integer is in an invalid format." : v + " is in an invalid format."),
                ParsingErrorCode.Overflow => name != null ?
                    (v == null ? name + " was either too large or too small." : name + (byteSize == 1 || byteSize == -1 ? " was either too large or too small for an " : " was either too large or too small for a ") + v + ".") :
                    (v == null ? "Integer was either too large or too small." : (byteSize == 1 || byteSize == -1 ? "Integer was either too large or too small for an " : "Integer was either too large or too small for a ") + v + "."),
                ParsingErrorCode.IntBase => v == null ? "Unsupported base for an integer." : (byteSize == 1 || byteSize == -1 ? "Unsupported base for an " : "Unsupported base for a ") + v + ".",
                ParsingErrorCode.IntNeg => v == null ? "Non-negative integer is required." : (byteSize == 1 || byteSize == -1 ? "Non-negative integer is required for an " : "Non-negative integer is required for a ") + v + ".",
                _ => throw Error.ArgumentOutOfRangeException_Enum<ParsingErrorCode>(ThrowArg.code, code)
            };
        }

        /// <summary>Gets the error message from a <see cref="ParsingErrorCode"/> code for a builtin real <see cref="Type"/> specified by <paramref name="isSingle"/>.</summary>
        public static string GetErrorMessageFloat(this ParsingErrorCode code, bool isSingle) =>
            code == ParsingErrorCode.NullOrEmpty ? (isSingle ? "A single-precision floating-point number expected." : "A double-precision floating-point number expected.") :
            code == ParsingErrorCode.Format ? (isSingle ? "Invalid format for a single-precision floating-point number." : "Invalid format for a double-precision floating-point number.") :
            code == ParsingErrorCode.Overflow ? (isSingle ? "Value was either too large or too small for a single-precision floating-point number." : "Value was either too large or too small for a double-precision floating-point number.") :
            throw Error.ArgumentOutOfRangeException_Enum<ParsingErrorCode>(ThrowArg.code, code);

        /// <summary>Gets the error message from a <see cref="ParsingErrorCode"/> code for a builtin real <see cref="Type"/>.</summary>
        /// <typeparam name="T">Only <see cref="float"/> and <see cref="double"/> are allowed.</typeparam>
        public static string GetErrorMessageFloat<T>(this ParsingErrorCode code)
        {
            // Only float and double pass; any other T is handed to
            // Throw.ArgumentException_MustBeFloatingPointTypeCLR before a message is built.
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Single:
                case TypeCode.Double: break;
                default: Throw.ArgumentException_MustBeFloatingPointTypeCLR(); break;
            }

            return code.GetErrorMessageFloat(typeof(T) == typeof(float));
        }

        /// <summary>Gets the error message from a <see cref="ParsingErrorCode"/> code for <see cref="bool"/>.</summary>
        public static string GetErrorMessageBool(this ParsingErrorCode code) =>
            code == ParsingErrorCode.NullOrEmpty ? "Boolean expected; one of the following: true, false, 0, or 1." :
            code == ParsingErrorCode.Format ? "Invalid format for a Boolean; one of the following: true, false, 0, or 1." :
            code == ParsingErrorCode.Overflow ? "Value was either too large or too small for a Boolean; one of the following: true, false, 0, or 1." :
            throw Error.ArgumentOutOfRangeException_Enum<ParsingErrorCode>(ThrowArg.code, code);

        /// <summary>Parses <see cref="byte"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out byte result, bool allowNeg = false)
        {
            // Parses the full uint range, then narrows; the cast round trip fails above 255.
            // Example: "300" gives 300, (byte)300 is 44, so Overflow. With allowNeg, "-1" parses
            // to 0xFFFFFFFF and fails here too, so a negative spelling gets through only when its
            // value is zero.
            var code = TryParse(value, baseValue, out uint r, allowNeg);
            if (code == ParsingErrorCode.None)
            {
                if ((byte)r == r)
                {
                    result = (byte)r;
                    return ParsingErrorCode.None;
                }

                code = ParsingErrorCode.Overflow;
            }

            // Every failure, whether in parsing or in range, leaves result 0.
            result = 0;
            return code;
        }

        /// <summary>Parses <see cref="sbyte"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out sbyte result)
        {
            // Parses as int, so hex and binary up to 32 bits arrive as their two's complement; the
            // round trip then keeps -128..127. Example: hex "ff" is 255 as an int and is Overflow,
            // while hex "-80" is -128 and fits.
            var code = TryParse(value, baseValue, out int r);
            if (code == ParsingErrorCode.None)
            {
                if ((sbyte)r == r)
                {
                    result = (sbyte)r;
                    return ParsingErrorCode.None;
                }

                code = ParsingErrorCode.Overflow;
            }

            result = 0;
            return code;
        }

        /// <summary>Parses <see cref="ushort"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out ushort result, bool allowNeg = false)
        {
            // Same scheme as the byte overload, with the round trip keeping 0..65535.
            var code = TryParse(value, baseValue, out uint r, allowNeg);
            if (code == ParsingErrorCode.None)
            {
                if ((ushort)r == r)
                {
                    result = (ushort)r;
                    return ParsingErrorCode.None;
                }

                code = ParsingErrorCode.Overflow;
            }

            result = 0;
            return code;
        }

        /// <summary>Parses <see cref="short"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out short result)
        {
            // Because the int parse treats a full 32-bit hex value as negative, hex "ffffffff"
            // reads as -1 and fits, while "ffff" is 65535 and is Overflow.
            var code = TryParse(value, baseValue, out int r);
            if (code == ParsingErrorCode.None)
            {
                if ((short)r == r)
                {
                    result = (short)r;
                    return ParsingErrorCode.None;
                }

                code = ParsingErrorCode.Overflow;
            }

            result = 0;
            return code;
        }

        /// <summary>Parses <see cref="uint"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out uint result, bool allowNeg = false)
        {
            // Null and empty share one code, so messages cannot tell them apart.
            if (value == null || value.Length == 0)
            {
                result = 0;
                return ParsingErrorCode.NullOrEmpty;
            }

            uint n = (uint)value.Length;
            if (n == 1)
            {
                // One-char fast path: digit is the char minus '0' as unsigned, so chars below '0'
                // wrap to huge values and fall through to the letter check; '0' yields 0 before
                // the base is even checked.
                uint digit = (uint)(Memory.Unsafe.GetFirstCharReference(value) - '0');
                if (digit != 0)
                {
                    // The base is checked only for a nonzero single char; longer input meets it in
                    // the dispatch below.
                    if (baseValue != 2 && baseValue != 10 && baseValue != 16)
                    {
                        result = 0;
                        return ParsingErrorCode.IntBase;
                    }

                    if (baseValue == 2 ? digit > 1 : digit > 9)
                    {
                        // Restores the char, lowercases ASCII letters with 0x20 and requires
                        // 'a'..'f'; unsigned subtraction makes chars below 'a' fail as well. The
                        // next line maps letters to 10..15, e.g. 'F' becomes 'f' (102) minus 87 =
                        // 15.
                        if (baseValue != 16 || ((digit = (digit + '0') | 0x20) - 'a') >= 6)
                        {
                            result = 0;
                            return ParsingErrorCode.Format;
                        }

                        digit -= 'a' - 10;
                    }
                }

                result = digit;
                return ParsingErrorCode.None;
            }

            // allowNeg travels on, so an unsigned value accepts '-' only when the caller asks.
            if (baseValue == 10)
            {
                return TryParseDec(value, out result, allowNeg);
            }

            if (baseValue == 16)
            {
                return TryParseHex(value, out result, allowNeg);
            }

            if (baseValue == 2)
            {
                return TryParseBin(value, out result, allowNeg);
            }

            // Unsupported base: text made only of '0's still reads as zero, anything else is
            // IntBase.
            result = 0;
            if (IsZero(value, n))
            {
                return ParsingErrorCode.None;
            }

            return ParsingErrorCode.IntBase;
        }

        /// <summary>Parses <see cref="int"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out int result)
        {
            if (value == null || value.Length == 0)
            {
                result = 0;
                return ParsingErrorCode.NullOrEmpty;
            }

            uint n = (uint)value.Length;
            if (n == 1)
            {
                // Same path as the uint overload, but the difference wraps within 16 bits; chars
                // below '0' still land above 9 and fail the letter check.
                uint digit = (ushort)(Memory.Unsafe.GetFirstCharReference(value) - '0');
                if (digit != 0)
                {
                    if (baseValue != 2 && baseValue != 10 && baseValue != 16)
                    {
                        result = 0;
                        return ParsingErrorCode.IntBase;
                    }

                    if (baseValue == 2 ? digit > 1 : digit > 9)
                    {
                        if (baseValue != 16 || ((digit = (digit + '0') | 0x20) - 'a') >= 6)
                        {
                            result = 0;
                            return ParsingErrorCode.Format;
                        }

                        digit -= 'a' - 10;
                    }
                }

                result = (int)digit;
                return ParsingErrorCode.None;
            }

            // The int helpers are signed, so '-' is always allowed; decimal is capped at
            // int.MaxValue while hex and binary may use all 32 bits, e.g. hex "80000000" is
            // int.MinValue.
            if (baseValue == 10)
            {
                return TryParseDec(value, out result);
            }

            if (baseValue == 16)
            {
                return TryParseHex(value, out result);
            }

            if (baseValue == 2)
            {
                return TryParseBin(value, out result);
            }

            result = 0;
            if (IsZero(value, n))
            {
                return ParsingErrorCode.None;
            }

            return ParsingErrorCode.IntBase;
        }

        /// <summary>Parses <see cref="ulong"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out ulong result, bool allowNeg = false)
        {
            if (value == null || value.Length == 0)
            {
                result = 0;
                return ParsingErrorCode.NullOrEmpty;
            }

            uint n = (uint)value.Length;
            if (n == 1)
            {
                uint digit = (uint)(Memory.Unsafe.GetFirstCharReference(value) - '0');
                if (digit != 0)
                {
                    if (baseValue != 2 && baseValue != 10 && baseValue != 16)
                    {
                        result = 0;
                        return ParsingErrorCode.IntBase;
                    }

                    if (baseValue == 2 ? digit > 1 : digit > 9)
                    {
                        if (baseValue != 16 || ((digit = (digit + '0') | 0x20) - 'a') >= 6)
                        {
                            result = 0;
                            return ParsingErrorCode.Format;
                        }

                        digit -= 'a' - 10;
                    }
                }

                result = digit;
                return ParsingErrorCode.None;
            }

            // Negatives pass only with allowNeg and are stored as 64-bit two's complement, so "-1"
            // becomes ulong.MaxValue.
            if (baseValue == 10)
            {
                return TryParseDec(value, out result, allowNeg);
            }

            if (baseValue == 16)
            {
                return TryParseHex(value, out result, allowNeg);
            }

            if (baseValue == 2)
            {
                return TryParseBin(value, out result, allowNeg);
            }

            result = 0;
            if (IsZero(value, n))
            {
                return ParsingErrorCode.None;
            }

            return ParsingErrorCode.IntBase;
        }

        /// <summary>Parses <see cref="long"/> from <paramref name="value"/> within one of the following bases: 2, 10, or 16.</summary>
        [SkipLocalsInit]
        public static ParsingErrorCode TryParse(string value, byte baseValue, out long result)
        {
            if (value == null || value.Length == 0)
            {
                result = 0;
                return ParsingErrorCode.NullOrEmpty;
            }

            uint n = (uint)value.Length;
            if (n == 1)
            {
                uint digit = (uint)(Memory.Unsafe.GetFirstCharReference(value) - '0');
                if (digit != 0)
                {
                    if (baseValue != 2 && baseValue != 10 && baseValue != 16)
                    {
                        result = 0;
                        return ParsingErrorCode.IntBase;
                    }

                    if (baseValue == 2 ? digit > 1 : digit > 9)
                    {
                        if (baseValue != 16 || ((digit = (digit + '0') | 0x20) - 'a') >= 6)
                        {
                            result = 0;
                            return ParsingErrorCode.Format;
                        }

                        digit -= 'a' - 10;
                    }
                }

                result = digit;
                return ParsingErrorCode.None;
            }

            // Signed 64-bit helpers: hex "8000000000000000" reads as long.MinValue, while decimal
            // stops at long.MaxValue.
            if (baseValue == 10)
            {
                return TryParseDec(value, out result);
            }

            if (baseValue == 16)
            {
                return TryParseHex(value, out result);
            }

            if (baseValue == 2)
            {
                return TryParseBin(value, out result);
            }

            result = 0;
            return IsZero(value, n) ? ParsingErrorCode.None : ParsingErrorCode.IntBase;
        }

        /// <summary>Parses <see cref="double"/> from the text <see cref="IlTokenReader.ReadFloat(out FormatFlags)"/> read; NaN and Infinity come from <paramref name="format"/>.</summary>
        public static ParsingErrorCode TryParse(string value, FormatFlags format, out double result)
        {
            // The text is parsed only when neither flag is set; otherwise value is ignored.
            if ((format & (FormatFlags.NaN | FormatFlags.Infinity)) == 0)
                return TryParse(value, out result, false);
            // NaN outranks Infinity, and Negative picks the sign only for infinity.
            result = (format & FormatFlags.NaN) != 0 ? double.NaN : (format & FormatFlags.Negative) != 0 ? double.NegativeInfinity : double.PositiveInfinity;
            return ParsingErrorCode.None;
        }

        /// <summary>Parses <see cref="float"/> from the text <see cref="IlTokenReader.ReadFloat(out FormatFlags)"/> read; NaN and Infinity come from <paramref name="format"/>.</summary>
        public static ParsingErrorCode TryParse(string value, FormatFlags format, out float result)
        {
            double d;
            // Finite text goes through the float parser so rounding to float happens once; NaN and
            // Infinity go through the double overload, and the cast keeps them NaN or infinite.
            var code = (format & (FormatFlags.NaN | FormatFlags.Infinity)) == 0 ? TryParse(value, out d, true) : TryParse(value, format, out d);
            // On failure d is 0, so result is 0; a double that came from a float converts back
            // exactly.
            result = (float)d;
            return code;
        }

        /// <summary>
        /// Parses a decimal real number in invariant format; with <paramref name="isSingle"/> it is
        /// rounded to <see cref="float"/>. A finite number too large for the type is Overflow.
        /// </summary>
        [SkipLocalsInit]
        private static ParsingErrorCode TryParse(string value, out double result, bool isSingle)
        {
            if (value == null || value.Length == 0)
            {
                result = 0;
                return ParsingErrorCode.NullOrEmpty;
            }

            // Allows only a leading sign, a decimal point and an exponent: no surrounding
            // whitespace, thousands separators, trailing sign or hex, and the invariant culture
            // fixes '.' as the separator.
            const System.Globalization.NumberStyles styles = System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowExponent;
            var culture = System.Globalization.CultureInfo.InvariantCulture;
            bool parsed;
            if (isSingle)
            {
                // Parsing straight to float rounds once; parsing to double and then casting could
                // round twice.
                parsed = float.TryParse(value, styles, culture, out float f);
                result = f;
            }
            else parsed = double.TryParse(value, styles, culture, out result);

            // Any rejected text becomes Format with result 0.
            if (!parsed)
            {
                result = 0;
                return ParsingErrorCode.Format;
            }

            // An infinite result is reported as Overflow, and result keeps that infinity.
            return double.IsInfinity(result) ? ParsingErrorCode.Overflow : ParsingErrorCode.None;
        }

        /// <summary>Tells whether the first <paramref name="length"/> chars of <paramref name="value"/> are all '0'.</summary>
        private static bool IsZero(string value, uint length)
        {
            // A length of 0 yields true; the callers pass the full length, which is at least 2
            // there.
            for (int i = 0; i < (int)length; i++)
            {
                if (value[i] != '0')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Parses an optional '-' and the digits of <paramref name="radix"/> into the two's
        /// complement of <paramref name="bits"/> width. A signed decimal must lie in the signed
        /// range; other non-negative values may use every bit (0xFFFFFFFF is -1 as an
        /// <see cref="int"/>). A negative value needs <paramref name="signed"/> or
        /// <paramref name="allowNeg"/> and must fit the signed range.
        /// </summary>
        [SkipLocalsInit]
        private static ParsingErrorCode TryParseInteger(string value, uint radix, int bits, bool signed, bool allowNeg, out ulong result)
        {
            // Set first so every early return leaves 0.
            result = 0;
            int i = 0, n = value.Length;
            // Only '-' counts as a sign.
            bool negative = n != 0 && value[0] == '-';
            if (negative)
            {
                // The sign is judged before any digit, so "-x" without permission is IntNeg rather
                // than Format.
                if (!signed && !allowNeg)
                    return ParsingErrorCode.IntNeg;
                i = 1;
            }

            // Nothing after the sign: empty text is NullOrEmpty, a lone "-" is Format.
            if (i == n)
                return n == 0 ? ParsingErrorCode.NullOrEmpty : ParsingErrorCode.Format;

            ulong magnitude = 0;
            for (; i < n; i++)
            {
                // Any char whose DigitValue is not below radix is Format, e.g. '2' in binary.
                uint digit = CharFuncs.DigitValue(value[i]);
                if (digit >= radix)
                    return ParsingErrorCode.Format;
                // Tests before multiplying that magnitude * radix + digit stays within ulong.
                // Example: decimal "18446744073709551616" (2^64) reaches 1844674407370955161
                // before the last 6, which exceeds (ulong.MaxValue - 6) / 10 =
                // 1844674407370955160, so Overflow.
                if (magnitude > (ulong.MaxValue - digit) / radix)
                    return ParsingErrorCode.Overflow;
                magnitude = magnitude * radix + digit;
            }

            // For 32 bits max is 0xFFFFFFFF and signedMax 0x7FFFFFFF; for 64 bits max is all ones
            // and signedMax 0x7FFF_FFFF_FFFF_FFFF.
            ulong max = ulong.MaxValue >> (64 - bits), signedMax = max >> 1;
            if (negative)
            {
                // A magnitude one past signedMax is allowed, so "-2147483648" at 32 bits gives
                // 0x80000000.
                if (magnitude > signedMax + 1)
                    return ParsingErrorCode.Overflow;
                // Negates in 64 bits, then masks to the width: "-1" at 32 bits is 0xFFFFFFFF.
                result = unchecked(0UL - magnitude) & max;
            }
            else
            {
                // Only a signed decimal is capped at signedMax; hex, binary and unsigned values
                // may fill the width.
                if (magnitude > (signed && radix == 10 ? signedMax : max))
                    return ParsingErrorCode.Overflow;
                result = magnitude;
            }

            return ParsingErrorCode.None;
        }

        /// <summary>
        /// The uint helpers parse unsigned and honor allowNeg, the int and long helpers parse
        /// signed with negatives always allowed, and the ulong helpers go straight to
        /// TryParseInteger at 64 bits.
        /// </summary>
        private static ParsingErrorCode TryParseDec(string value, out uint result, bool allowNeg) => TryParse32(value, 10, out result, false, allowNeg);
        private static ParsingErrorCode TryParseHex(string value, out uint result, bool allowNeg) => TryParse32(value, 16, out result, false, allowNeg);
        private static ParsingErrorCode TryParseBin(string value, out uint result, bool allowNeg) => TryParse32(value, 2, out result, false, allowNeg);
        private static ParsingErrorCode TryParseDec(string value, out int result) => TryParse32(value, 10, out result);
        private static ParsingErrorCode TryParseHex(string value, out int result) => TryParse32(value, 16, out result);
        private static ParsingErrorCode TryParseBin(string value, out int result) => TryParse32(value, 2, out result);
        private static ParsingErrorCode TryParseDec(string value, out ulong result, bool allowNeg) => TryParseInteger(value, 10, 64, false, allowNeg, out result);
        private static ParsingErrorCode TryParseHex(string value, out ulong result, bool allowNeg) => TryParseInteger(value, 16, 64, false, allowNeg, out result);
        private static ParsingErrorCode TryParseBin(string value, out ulong result, bool allowNeg) => TryParseInteger(value, 2, 64, false, allowNeg, out result);
        private static ParsingErrorCode TryParseDec(string value, out long result) => TryParse64(value, 10, out result);
        private static ParsingErrorCode TryParseHex(string value, out long result) => TryParse64(value, 16, out result);
        private static ParsingErrorCode TryParseBin(string value, out long result) => TryParse64(value, 2, out result);

        private static ParsingErrorCode TryParse32(string value, uint radix, out uint result, bool signed, bool allowNeg)
        {
            var code = TryParseInteger(value, radix, 32, signed, allowNeg, out ulong r);
            // On success r already fits 32 bits and on failure it is 0, so the cast loses nothing.
            result = (uint)r;
            return code;
        }

        private static ParsingErrorCode TryParse32(string value, uint radix, out int result)
        {
            var code = TryParse32(value, radix, out uint r, true, true);
            // The cast reinterprets the 32 bits, so 0xFFFFFFFF becomes -1.
            result = (int)r;
            return code;
        }

        private static ParsingErrorCode TryParse64(string value, uint radix, out long result)
        {
            var code = TryParseInteger(value, radix, 64, true, true, out ulong r);
            // Same reinterpretation at 64 bits: 0x8000000000000000 becomes long.MinValue.
            result = (long)r;
            return code;
        }

        #region One-Time Objects
        /// <summary>
        /// Boxed once when the class initializes, so code that needs an object can reuse these
        /// instead of boxing again each time.
        /// </summary>
        public static readonly object BoolTrue = true;
        public static readonly object BoolFalse = false;
        public static readonly object Byte1 = (byte)1;
        #endregion
    }
}
