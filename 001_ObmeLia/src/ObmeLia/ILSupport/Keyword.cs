namespace ObmeLia.ILSupport
{
    /// <summary>
    /// The ilasm words KeywordX.TryParse recognizes; each member's text is its name in lower case.
    /// BCL, MSCORLIB and ASSEMBLY lie below MinValue (VOID): they parse, but are resolution scope
    /// names, not keywords. MATH is MaxValue.
    /// </summary>
    public enum Keyword : byte
    {
        BCL,
        MSCORLIB,
        ASSEMBLY,
        VOID,
        BOOL,
        CHAR,
        INT,
        INT8,
        INT16,
        INT32,
        INT64,
        FLOAT,
        FLOAT32,
        FLOAT64,
        BYTEARRAY,
        UINT,
        UINT8,
        UINT16,
        UINT32,
        UINT64,
        TYPEDREF,
        FLAGS,
        CALLCONV,
        MDTOKEN,
        OBJECT,
        STRING,
        UNSIGNED,
        NATIVE,
        MATH,
    }
}
