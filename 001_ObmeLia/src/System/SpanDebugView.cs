/*
 * Debugger proxy for Span and ReadOnlySpan: each constructor stores the array returned by the
 * span's ToArray, and Items shows that array with its root hidden, so elements appear directly.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace System;

internal sealed class SpanDebugView<T> {
    private readonly T[] _array;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SpanDebugView(Span<T> span) {
        _array = span.ToArray();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public SpanDebugView(ReadOnlySpan<T> span) {
        _array = span.ToArray();
    }

    [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
    public T[] Items {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _array;
    }
}
