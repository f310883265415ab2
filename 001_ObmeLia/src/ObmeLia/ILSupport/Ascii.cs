namespace ObmeLia.ILSupport
{
    /// <summary>
    /// ASCII letters as char constants (Sym.cs builds its case masks from them).
    /// </summary>
    internal static class Ascii
    {
        public const char A = 'A';
        public const char a = 'a';
    }
}
