using System.Buffers;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using ObmeLia;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace System;

[DebuggerTypeProxy(typeof(SpanDebugView<>)), DebuggerDisplay("{ToString(),raw}")]
// ReSharper disable once PartialTypeWithSinglePart
[NonVersionable, Intrinsic]
// ReSharper disable once TooManyDeclarations
// ReSharper disable once MemberCanBeInternal
internal readonly ref partial struct ReadOnlySpan<T>
#nullable disable
{
    /// <summary>
    /// A byref or a native ptr.
    /// </summary>
    internal readonly unsafe void* _reference;

    /// <summary>
    /// The number of elements this Span contains.
    /// </summary>
    private readonly int _length;

    /// <summary>
    /// Creates a new span over the target unmanaged buffer.  Clearly this
    /// is quite dangerous, because we are creating arbitrarily typed T's
    /// out of a void*-typed block of memory.  And the length is not checked.
    /// But if this creation is correct, then all subsequent uses are correct.
    /// </summary>
    /// <param name="pointer">An unmanaged pointer to memory.</param>
    /// <param name="length">The number of <typeparamref name="T"/> elements the memory contains.</param>
    /// <exception cref="System.ArgumentException">
    /// Thrown when <typeparamref name="T"/> is reference type or contains pointers and hence cannot be stored in unmanaged memory.
    /// </exception>
    /// <exception cref="System.ArgumentOutOfRangeException">
    /// Thrown when the specified <paramref name="length"/> is negative.
    /// </exception>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [CLSCompliant(false)]
    public unsafe ReadOnlySpan(void* pointer, int length) {
        // Only unmanaged element types are allowed, because raw memory cannot hold GC-tracked
        // references.
        if (Unsafe.IsReferenceOrContainsReferences<T>()) {
            Throw.ArgumentException($"Cannot use type '{TypeOf<T>.Value}'. Only value types without pointers or references are supported.");
        }

        // Negative lengths are rejected; the pointer is not validated.
        if (length < 0) {
            Throw.ArgumentOutOfRangeException_NeedNonNegNum(ThrowArg.length);
        }

        _reference = pointer;
        _length = length;
    }

    /// <summary>
    /// Returns the length of this span.
    /// </summary>
    public int Length {
        [MethodImpl(MethodImplOptions.AggressiveInlining), Intrinsic, NonVersionable]
        get => _length;
    }

    /// <summary>
    /// Returns true if Length is 0.
    /// </summary>
    public bool IsEmpty {
        [NonVersionable, MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => 0 == _length;
    }

    /// <summary>
    /// Returns a reference to specified element of the Span.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    /// <exception cref="System.IndexOutOfRangeException">
    /// Thrown when index less than 0 or index greater than or equal to Length
    /// </exception>
    // ReSharper disable once RedundantAssignment
    public unsafe ref readonly T this[int index] {
        // Unchecked access, so the index must be within [0, Length).
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => ref Unsafe.Add(ref Unsafe.AsRef<T>(_reference), index);
    }

    /// <summary>
    /// Compares start address and length, never the elements.
    /// </summary>
    public static bool operator !=(ReadOnlySpan<T> left, ReadOnlySpan<T> right) => !(left == right);

    /// <summary>
    /// For <see cref="Span{T}"/>, this method is not supported as spans appear in contexts where
    /// definition of equality is not possible.
    /// <br />
    /// If you need value comparison (element by element), consider calling
    /// <see cref="SequenceEqual(ReadOnlySpan{Char})"/> instead.
    /// <br />
    /// If you need reference comparison, consider:
    /// <code>
    /// Span&lt;int> a = stackalloc int[3] { 1, 2, 3 };
    /// Span&lt;int> b = a;
    /// var areSame = Unsafe.AreSame(ref MemoryMarshal.GetReference(a),
    ///                              ref MemoryMarshal.GetReference(b));
    /// </code>
    /// </summary>
    [Obsolete("Equals() on ReadOnlySpan will always throw an exception. Use the equality operator instead.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Explicitly not implemented.")]
    public override bool Equals(object obj) {
        // Defining an Equals override causes hashing operations to malfunction when using
        // the type as a key, such as in a Dictionary.
        // Iff Equals() used element-by-element equality, it'd break part of Equals()
        // contract about non-equal objects having non-equal hashcodes.
        // It can lead to very elusive bugs.
        throw new NotSupportedException("SR.NotSupported_CannotCallEqualsOnSpan");
    }

    /// <summary>
    /// GetHashCode is not supported as spans have element equality that appears in the contexts where
    /// definition of equality or hashing a sequence is not possible.
    /// <br />
    /// Additionally, GetHashCode would break part of Equals()
    /// contract about non-equal objects having non-equal hashcodes.
    /// </summary>
    [Obsolete("GetHashCode() on ReadOnlySpan will always throw an exception.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override int GetHashCode() {
        // Always throws; spans are not meant to be hashed.
        throw new NotSupportedException("SR.NotSupported_CannotCallGetHashCodeOnSpan");
    }

    /// <summary>
    /// Defines an implicit conversion of an array to a Span{T}
    /// </summary>
    public static implicit operator ReadOnlySpan<T>(T[] array) => new(array);

    /// <summary>
    /// Defines an implicit conversion of a <see cref="ArraySegment{T}"/> to a <see cref="Span{T}"/>
    /// </summary>
    public static implicit operator ReadOnlySpan<T>(ArraySegment<T> segment) => new(segment.Array, segment.Offset, segment.Count);

    /// <summary>
    /// Returns an empty <see cref="Span{T}"/>
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public static ReadOnlySpan<T> Empty {
        // default gives a null reference and length 0.
        [MethodImpl(MethodImplOptions.AggressiveInlining), SkipLocalsInit]
        get => default;
    }

    // ReSharper disable once IdentifierTypo
    /// <summary>
    /// Returns an enumerator for this Span
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining), SkipLocalsInit]
    public Enumerator GetEnumerator() => new(this);

    /// <summary>
    /// Checks whether both spans have the same length and refer to the same memory.
    /// </summary>
    /// <param name="left">The left side of the operator.</param>
    /// <param name="right">The right side of the operator.</param>
    /// <returns>True if match, false if mismatch.</returns>
    // ReSharper disable once UnusedMember.Global
    public static unsafe bool operator ==(ReadOnlySpan<T> left, ReadOnlySpan<T> right) =>
        left._length == right._length &&
        left._reference == right._reference;

    /// <summary>
    /// Returns the characters of this span when it holds chars, otherwise
    /// "System.ReadOnlySpan&lt;{Type}&gt;[{Length}]".
    /// </summary>
    /// <returns></returns>
    public override unsafe string ToString() {
        // For char, the span's memory is returned as a string; for other element types, only the
        // type name and length appear.
        return TypeOf<T>.Value == TypeOf<char>.Value
            ? new string((char*)_reference, 0, _length)
            : $"System.ReadOnlySpan<{TypeOf<T>.Value.Name}>[{_length}]";
    }

    /// <summary>
    /// Enumerator for the <see cref="ReadOnlySpan{T}"/> structure.
    /// </summary>
    public ref struct Enumerator {
        /// <summary>
        /// Creates a new enumerator from a given <see cref="ReadOnlySpan{T}"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Enumerator(ReadOnlySpan<T> span) {
            // Starting at -1 lets the first MoveNext advance to element 0.
            _span = span;
            _index = -1;
        }

        /// <summary>
        /// Advances the enumerator to the next index of the Span.
        /// </summary>
        /// <returns>If the move operation succeeded.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MoveNext() {
            // Once _span.Length is reached, the index stays put and MoveNext keeps returning
            // false.
            int index = _index + 1;
            if (_span.Length > index) {
                _index = index;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a reference to the current span index.
        /// </summary>
        public ref readonly T Current {
            // Read it only after MoveNext has returned true, since the indexer performs no bounds
            // check.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref _span[_index];
        }

        private readonly ReadOnlySpan<T> _span;
        private int _index;
    }
}
