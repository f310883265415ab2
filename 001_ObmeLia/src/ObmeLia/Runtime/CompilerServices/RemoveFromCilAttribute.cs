/*
 * Declares marker attributes that carry no data except the single name in ClearLocalNameAttribute.
 * Each one limits where it may be applied through AttributeUsage and sets Inherited to false, so
 * it is not inherited by derived classes or overriding members.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Runtime.CompilerServices
{
    /// <summary>
    /// Allowed on methods only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    class RemoveFromCilAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, Inherited = false)]
    class PinnableAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Delegate, Inherited = false)]
    class DeleteNonPublicConstantsAttribute : Attribute { }

    /// <summary>
    /// The mask keeps every target except assemblies and modules.
    /// </summary>
    [AttributeUsage(AttributeTargets.All & ~(AttributeTargets.Assembly | AttributeTargets.Module), Inherited = false)]
    class CompilerDeletedAttribute : Attribute { }

    /// <summary>
    /// Allowed at assembly and module level as well as on types, constructors, methods and
    /// delegates.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Delegate, Inherited = false)]
    class ClearLocalNamesAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    class ClearParameterNamesAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, Inherited = false)]
    class ClearGenericParameterNamesAttribute : Attribute { }

    /// <summary>
    /// AllowMultiple defaults to false, so a member can carry only one of these, naming one local.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
    class ClearLocalNameAttribute : Attribute
    {
        public readonly string Name;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ClearLocalNameAttribute(string name) => Name = name;
    }

    /// <summary>
    /// Allowed on any target, including assemblies and modules.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    class ClearNameAttribute : Attribute { }
}
