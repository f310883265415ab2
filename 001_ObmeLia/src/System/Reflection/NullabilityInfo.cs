using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Enumerable = System.Linq.Enumerable;

#nullable disable annotations // Progressive annotations

namespace System.Reflection;

/// <summary>
/// A class that represents nullability info
/// </summary>
public sealed class NullabilityInfo {
    /// <summary>
    /// Stores the given values as-is; elementType and typeArguments may be null where they do not
    /// apply.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal NullabilityInfo(Type type, NullabilityState readState, NullabilityState writeState, NullabilityInfo elementType, NullabilityInfo[] typeArguments) {
        Type = type;
        ReadState = readState;
        WriteState = writeState;
        ElementType = elementType;
        GenericTypeArguments = typeArguments;
    }

    public Type Type { get; }

    /// <summary>
    /// Setters are internal so the builder can adjust states after construction; outside code only
    /// reads them.
    /// </summary>
    public NullabilityState ReadState {
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal set;
        get;
    }

    public NullabilityState WriteState {
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal set;
        get;
    }

    /// <summary>
    /// Only valid on arrays.
    ///
    /// If type is `Int32[][]`, it's `Int32[]`.
    /// If type is `T[][]` and you pass in `string[][]`, it's `string[]`.
    /// If type is `T[]` and you pass in `string[]`, it's `string`.
    /// Note that you lose information about multidimensional arrays.
    /// </summary>
    public NullabilityInfo ElementType { get; }

    /// <summary>
    /// Only valid on Nullable&lt;T&gt; and other generic types.
    /// </summary>
    public NullabilityInfo[] GenericTypeArguments { get; }
}
