namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a member the JIT may treat as an intrinsic. The runtime's own attribute is internal to
    /// CoreLib, so this marker stands in for it; it changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Field, Inherited = false)]
    internal sealed class IntrinsicAttribute : Attribute { }
}
