/// <summary>
/// Forwards the process entry point and its arguments unchanged to ObmeLia.ILSupport.Program.Main.
/// </summary>
internal static class Program {
    static void Main(string[] args) {
        ObmeLia.ILSupport.Program.Main(args);
    }
}
