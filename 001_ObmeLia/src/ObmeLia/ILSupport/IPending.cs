namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Marks an entry that stands for something referenced before its declaration was read; it
    /// stays pending until that declaration turns up.
    /// </summary>
    public interface IPending
    {
    }
}
