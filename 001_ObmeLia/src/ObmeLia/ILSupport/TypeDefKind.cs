using System;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// The kind of type a signature must name. Class and Struct are the two low bits
    /// (ClassStructMask); A and B pick a base type (with Struct, A is System.Enum; with Class, A is
    /// System.Exception and B System.Delegate or System.Attribute); Interface and NonInterface
    /// require or forbid an interface.
    /// </summary>
    [Flags]
    public enum TypeDefKind : byte
    {
        None = 0,
        Class = 1,
        Struct = 2,
        ClassStructMask = Class | Struct,
        A = 4,
        B = 8,
        Interface = 16,
        NonInterface = 32,

        ValueType = Struct,
        PEFileKnows = Struct,
        Enum = Struct | A,
        Exception = Class | A | NonInterface,
        Delegate = Class | B | NonInterface,
        Attribute = Class | B,
        NonInterfaceClass = Class | NonInterface,
    }
}
