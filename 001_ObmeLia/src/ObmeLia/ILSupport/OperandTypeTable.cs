namespace ObmeLia.ILSupport
{
    /// <summary>
    /// The operand types of the CLI evaluation stack (ECMA-335 III.1.5). ByRef must stay the last
    /// valid member (OperandTypeTableX.Verify); None marks no type.
    /// </summary>
    public enum OperandTypeTable : byte
    {
        Int32,
        Int64,
        NativeInt32,
        F,
        O,
        ByRef,
        None = byte.MaxValue,
    }
}
