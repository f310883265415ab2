using System.Buffers;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using ObmeLia;

namespace System;

[DebuggerTypeProxy(typeof(SpanDebugView<>)), DebuggerDisplay("{ToString(),raw}")]
[NonVersionable, Intrinsic]
internal readonly ref partial struct Span<T> {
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
    public unsafe Span(void* pointer, int length) {
        // Only unmanaged element types are allowed, since the GC cannot track references stored in
        // raw memory.
        if (ObmeLia.Memory.Unsafe.IsReferenceOrContainsReferences<T>()) {
            Throw.ArgumentException($"Cannot use type '{TypeOf<T>.Value}'. Only value types without pointers or references are supported.");
        }

        // Negative lengths are rejected. The pointer itself is never checked, so null with length
        // 0 gives an empty span.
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
        [MethodImpl(MethodImplOptions.AggressiveInlining), NonVersionable]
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
    public unsafe ref T this[int index] {
        // No bounds check: any index outside [0, Length) reads or writes outside the buffer.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => ref Unsafe.Add(ref Unsafe.AsRef<T>(_reference), index);
    }

    /// <summary>
    /// Reference comparison, meaning the same start address and the same length, not element
    /// comparison.
    /// </summary>
    public static bool operator !=(Span<T> left, Span<T> right) => !(left == right);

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
    [Obsolete("Equals() on Span will always throw an exception. Use the equality operator instead.")]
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
    [Obsolete("GetHashCode() on Span will always throw an exception.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override int GetHashCode() {
        // Always throws; spans are not meant to be hashed.
        throw new NotSupportedException("SR.NotSupported_CannotCallGetHashCodeOnSpan");
    }

    /// <summary>
    /// Defines an implicit conversion of an array to a Span{T}
    /// </summary>
    public static implicit operator Span<T>(T[] array) => new(array);

    /// <summary>
    /// Defines an implicit conversion of a <see cref="ArraySegment{T}"/> to a <see cref="Span{T}"/>
    /// </summary>
    public static implicit operator Span<T>(ArraySegment<T> segment) => new(segment.Array, segment.Offset, segment.Count);

    /// <summary>
    /// Returns an empty <see cref="Span{T}"/>
    /// </summary>
    // ReSharper disable once UnusedMember.Global
    public static Span<T> Empty {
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

    /// <param name="buffer">The target ptr to object instance to fill with 0's.</param>
    /// <param name="byteCount">The sizeof(T) * items count i.e. begin to end in bytes</param>
    [SkipLocalsInit]
    private static unsafe void ZeroMemory(byte* buffer, nuint byteCount) {
        // Clears byteCount bytes at buffer. Small sizes use fixed-width stores; large sizes zero a
        // prefix and then copy it onto itself.
        nuint u;
        // For sizes above 32, the first 8 bytes are zeroed, and then each copy duplicates the
        // zeroed prefix [0, u) into [u, 2u), doubling it.
        if (byteCount > 32) {
            *(ulong*)buffer = 0;

            // Each pass of the unrolled loop doubles u five times; limit keeps the final u within
            // the buffer.
            nuint limit = byteCount >> 5;

            // The loop's first shift raises u to 8, matching the 8 zeroed bytes.
            u = 4;

            while ((u <<= 1) <= limit) {
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
            }

            // The remaining doublings are run three at a time while u <= byteCount/8.
            limit = byteCount >> 3;

            while (u <= limit) {
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
            }

            // Single doublings continue while 2u still fits in byteCount.
            limit = byteCount >> 1;

            while (u <= limit) {
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, u);
                u <<= 1;
            }

            // Copies the tail that is shorter than the zeroed prefix. For example, with byteCount
            // 40, u grows 8, 16, 32, and then the last 8 bytes are copied.
            if (byteCount != u) {
                ObmeLia.Memory.Unsafe.MemoryCopy(buffer + u, buffer, byteCount - u);
            }
        } else if (byteCount != 0) {
            // Sizes from 1 to 32 clear from the end downward, first in 16-byte pairs, then 8, 4
            // and 2 bytes, and finally 1 byte at the start.
            u = byteCount >> 4;
            while (u-- != 0) {
                *(ulong*)(buffer + (byteCount - 8)) = 0;
                byteCount -= 8;
                *(ulong*)(buffer + (byteCount - 8)) = 0;
                byteCount -= 8;
            }

            // At most one 8-byte store remains after the 16-byte loop.
            u = byteCount >> 3;
            while (u-- != 0) {
                byteCount -= 8;
                *(ulong*)(buffer + byteCount) = 0;
            }

            u = byteCount >> 2;
            while (u-- != 0) {
                byteCount -= 4;
                *(uint*)(buffer + byteCount) = 0;
            }

            u = byteCount >> 1;

            while (u-- != 0) {
                byteCount -= 2;
                *(ushort*)(buffer + byteCount) = 0;
            }

            // An odd remainder can only be the first byte.
            if (byteCount != 0) {
                *buffer = 0;
            }
        }
    }

    /// <summary>
    /// Checks whether both spans have the same length and refer to the same memory.
    /// </summary>
    /// <param name="left">The left side of the operator.</param>
    /// <param name="right">The right side of the operator.</param>
    /// <returns>True if match, false if mismatch.</returns>
    // ReSharper disable once UnusedMember.Global
    public static unsafe bool operator ==(Span<T> left, Span<T> right) =>
        left._length == right._length &&
        (void*)left._reference == right._reference;

    /// <summary>
    /// Returns the characters of this span when it holds chars, otherwise
    /// "System.Span&lt;{Type}&gt;[{Length}]".
    /// </summary>
    /// <returns></returns>
    public override unsafe string ToString() {
        // For char, the raw memory is rendered as text; the debugger display relies on this.
        return TypeOf<T>.Value == TypeOf<char>.Value
            ? new string((char*)_reference, 0, _length)
            : $"System.Span<{TypeOf<T>.Value.Name}>[{_length}]";
    }

    /// <summary>
    /// Enumerator for the <see cref="Span{T}"/> structure.
    /// </summary>
    public ref struct Enumerator {
        /// <summary>
        /// Creates a new enumerator from a given <see cref="Span{T}"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Enumerator(Span<T> span) {
            // Index starts at -1, so the first MoveNext lands on element 0.
            _span = span;
            _index = -1;
        }

        /// <summary>
        /// Advances the enumerator to the next index of the Span.
        /// </summary>
        /// <returns>If the move operation succeeded.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool MoveNext() {
            // Index stops at Length, so further calls keep returning false and never move past the
            // end.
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
        public ref T Current {
            // Valid only after MoveNext has returned true; before that, _index is -1 and the
            // indexer does no check.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref _span[_index];
        }

        private readonly Span<T> _span;
        private int _index;
    }
}
