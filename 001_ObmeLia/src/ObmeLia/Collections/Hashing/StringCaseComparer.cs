namespace ObmeLia.Collections.Hashing;

using System;
using System.Runtime.CompilerServices;

/// <summary>
/// The non-generic members of StringCaseComparer: null sorts first and equals only null; any
/// other value that is no StringCase is rejected.
/// </summary>
sealed partial class StringCaseComparer
{
    int System.Collections.IComparer.Compare(object? x, object? y)
    {
        if (x == y) return 0;
        if (x is null) return -1;
        if (y is null) return 1;
        if (x is StringCase a && y is StringCase b) return Compare(in a, in b);
        throw Error.ArgumentException_InvalidArgumentForComparison();
    }

    bool System.Collections.IEqualityComparer.Equals(object? x, object? y)
    {
        if (x == y) return true;
        if (x is null || y is null) return false;
        if (x is StringCase a && y is StringCase b) return Equals(in a, in b);
        throw Error.ArgumentException_InvalidArgumentForComparison();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    int System.Collections.IEqualityComparer.GetHashCode(object obj)
        => obj is StringCase value ? GetHashCode(in value) : throw Error.ArgumentException_WrongValueType(obj, typeof(StringCase));
}
