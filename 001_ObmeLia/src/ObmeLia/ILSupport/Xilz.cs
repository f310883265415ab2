namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Names the IL support compares and emits often; a leading underscore marks a namespace.
    /// </summary>
    internal static class Xilz
    {
        public const string ctor = ".ctor";
        public const string cctor = ".cctor";
        public const string CompilerGeneratedAttribute = "CompilerGeneratedAttribute";
        public const string IsUnmanagedAttribute = "IsUnmanagedAttribute";
        public const string AssemblyCompanyAttribute = "AssemblyCompanyAttribute";
        public const string _System_Runtime_InteropServices = "System.Runtime.InteropServices";
        public const string _System_Runtime_CompilerServices = "System.Runtime.CompilerServices";
        public const string _System_Reflection = "System.Reflection";
        public const string _System_Private_CoreLib = "System.Private.CoreLib";
        public const string netstandard = "netstandard";
    }
}
