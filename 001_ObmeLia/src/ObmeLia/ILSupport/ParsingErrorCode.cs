namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Result of a number or boolean parse. None and NoError are the same value and both mean
    /// success; every other member names why the text was rejected.
    /// </summary>
    public enum ParsingErrorCode
    {
        None = 0,
        NoError = 0,
        Format,
        Overflow,
        NullOrEmpty,
        IntBase,
        IntNeg,
    }
}
