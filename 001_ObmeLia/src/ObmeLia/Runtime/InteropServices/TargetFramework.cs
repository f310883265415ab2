namespace ObmeLia.Runtime.InteropServices
{
    /// <summary>
    /// The kind of .NET a framework moniker or the running runtime belongs to.
    /// </summary>
    public enum TargetFramework
    {
        Unknown,
        Framework,
        Core,
        NET,
        Standard,
    }
}
