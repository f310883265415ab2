/*
 * Root of the tool's exception types, derived from ApplicationException; subclasses that pass no
 * message of their own inherit the default text of its parameterless form.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport;

public class IlSupportException : ApplicationException
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlSupportException() : base("An error occurred while compiling IL.") { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlSupportException(string message) : base(message) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlSupportException(string message, Exception inner) : base(message, inner) { }
}
