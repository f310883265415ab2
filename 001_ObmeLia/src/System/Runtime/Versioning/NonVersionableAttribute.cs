namespace System.Runtime.Versioning
{
    /// <summary>
    /// Marks a member whose body may be inlined across version bubbles. The runtime's own attribute
    /// is internal to CoreLib, so this marker stands in for it; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false, Inherited = false)]
    internal sealed class NonVersionableAttribute : Attribute { }
}
