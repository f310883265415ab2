namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Kind of debug information kept for the merged code. Under Full the method bodies keep their
    /// instructions as written, so debug offsets stay valid; None lets CilBuilder shorten them.
    /// </summary>
    public enum DebugType
    {
        None,
        Full,
    }
}
