using System;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// What IlTokenReader.ReadFloat found in the text it returns; Number.TryParse reads NaN and
    /// Infinity from the flags alone.
    /// </summary>
    [Flags]
    public enum FormatFlags : byte
    {
        None = 0,
        Negative = 1,
        DecimalPoint = 1 << 1,
        Exponent = 1 << 2,
        NaN = 1 << 3,
        Infinity = 1 << 4,
    }
}
