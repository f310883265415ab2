using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Character constants and tests of the IL tokenizer.
    /// </summary>
    internal static class CharFuncs
    {
        /// <summary>A solidus ('/') that is the text itself, not the start of a comment.</summary>
        public const char SolidusAsLiteral = '/';

        /// <summary>
        /// The value of an ASCII digit or letter as a digit of bases up to 36 ('a' and 'A' are
        /// 10); any other char gives a value of 36 or more.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint DigitValue(int c)
        {
            uint d = (uint)(c - '0');
            if (d <= 9) return d;
            d = (uint)((c | 0x20) - 'a');
            return d < 26 ? d + 10 : uint.MaxValue;
        }
    }
}
