using dnlib.DotNet;
using ObmeLia.Memory;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    internal static class NameOwnerCodeX
    {
        /// <summary>
        /// Indexed by the numeric value of NameOwnerCode. The entries must keep enum order through
        /// NamedArg.
        /// </summary>
        static readonly string[] errors = {"Type name expected.", "Member name expected.", "Name expected for type resolution scope.", "File name expected.", "Module name expected.", "Name expected for manifest resource.", "Field name expected.", "Method name expected.", "Event name expected.", "Property name expected.", "Parameter name expected.", "Local variable name expected.", "Generic parameter name expected.", "Name expected for named argument."};
        static readonly string[] names = {"type name", "member name", "name for type resolution scope", "file name", "module name", "name for manifest resource.", "field name", "method name", "event name", "property name", "parameter name", "local variable name", "generic parameter name", "name for named argument"};
        internal const NameOwnerCode MaxValue = NameOwnerCode.NamedArg;

        /// <summary>
        /// Codes above NamedArg fall back to the dotted-name message. The unchecked lookup relies
        /// on the table covering every code up to NamedArg.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string GetError(this NameOwnerCode code)
            => code <= NameOwnerCode.NamedArg ? ObmeLia.Memory.Unsafe.GetRef(errors, (byte)code) : "Dotted name expected.";

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static string GetName(this NameOwnerCode code)
            => code <= NameOwnerCode.NamedArg ? ObmeLia.Memory.Unsafe.GetRef(names, (byte)code) : "dotted name";
    }
}
