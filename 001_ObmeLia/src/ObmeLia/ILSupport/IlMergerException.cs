/*
 * Error type for failures while merging IL, with its own default text; otherwise it adds nothing
 * to the shared IL-support base.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport;

public class IlMergerException : IlSupportException
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlMergerException() : base("An error occurred while merging IL.") { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlMergerException(string message) : base(message) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlMergerException(string message, Exception inner) : base(message, inner) { }
}
