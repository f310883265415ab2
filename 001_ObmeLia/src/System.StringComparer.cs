/*
 * Caches the framework's ordinal and ordinal-ignore-case comparers in static fields and adds a
 * string extension that tests equality ignoring case through the cached comparer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;

#nullable enable

internal static class StringComparer
{
    internal static readonly System.StringComparer Ordinal = System.StringComparer.Ordinal;
    internal static readonly System.StringComparer OrdinalIgnoreCase = System.StringComparer.OrdinalIgnoreCase;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [SecuritySafeCritical]
    internal static bool EqualsOrdinalIgnoreCase( this string value, string comparand ) => OrdinalIgnoreCase.Equals( value, comparand );
}
