/*
 * Represents a zero-based line and column pair as two ulong fields laid out back to back, ordered
 * by line first and then column. The comparison and equality members read both fields through
 * ulong pointers, relying on the sequential 16-byte layout with the line at offset 0 and the
 * column at offset 8. IncrementColumn and IncrementLine move the position forward and throw
 * OverflowException when a counter wraps; ToString shows both values one-based.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObmeLia.ILSupport
{
    [Serializable]
    [DebuggerDisplay("{ToString()}")]
    [StructLayout(LayoutKind.Sequential, Size = 16, Pack = 8)] // unmanaged
    public partial struct Position : IComparable, IComparable<Position>, IEquatable<Position>
    {
        private static readonly Position _Default = default;
        /// <summary>
        /// Line offset; it must stay the first field because the pointer code reads offset 0 as the
        /// line.
        /// </summary>
        private ulong l;
        /// <summary>
        /// Column offset, read by the pointer code as the second ulong.
        /// </summary>
        private ulong c;

        /// <summary>The zero-based line.</summary>
        public readonly ulong LineOffset
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => l;
        }

        /// <summary>The zero-based column.</summary>
        public readonly ulong ColumnOffset
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => c;
        }

        public static Position Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _Default;
        }

        #region Exceptions

        /// <summary>
        /// The flag picks the message: true for the line, false for the column.
        /// </summary>
        private static OverflowException ErrorOverflowException(bool line)
            => new(line ? "Line was either too large or too small for a Position." : "Column was either too large or too small for a Position.");

        private static void ThrowOverflowException(bool line) => throw ErrorOverflowException(line);

        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal unsafe void IncrementColumn()
        {
            unchecked
            {
                // Pinning this gives a pointer; the second ulong is c, which is incremented in
                // place, and a result of 0 means it wrapped from ulong.MaxValue.
                fixed (Position* p = &this)
                    if ((*((ulong*)p + 1) = *((ulong*)p + 1) + 1) == ulong.MinValue)
                        ThrowOverflowException(false);
            }
        }

        #region Operators

        /// <summary>
        /// Compares both ulongs directly; the by-value parameters are locals, so their addresses
        /// can be taken without fixed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator ==(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            return (*a == *b) && (*(a + 1) == *(b + 1));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator !=(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            return (*a != *b) || (*(a + 1) != *(b + 1));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator <(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            // Lexicographic order: the line decides and the column only breaks a tie, so (1,9) <
            // (2,0) is true.
            return (x < w) || ((x == w) && (y < z));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator >=(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            // Equal lines fall back to the column being not smaller, so two equal positions
            // satisfy >=.
            return (x > w) || ((x == w) && !(y < z));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator <=(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            return (x < w) || ((x == w) && !(y > z));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool operator >(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            return (x > w) || ((x == w) && (y > z));
        }

        #endregion Operators

        #region static Compare, Equals

        /// <summary>
        /// Returns 0, 1 or -1, decided by line unless lines are equal; then the result comes from
        /// the column.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe short Compare(in Position value, in Position comparand)
        {
            // An in parameter may refer to a field of a heap object, so it is pinned before its
            // address is used.
            fixed (Position* p = &value, q = &comparand)
            {
                ulong* a = (ulong*)p, b = (ulong*)q;
                var (x, y) = (*a, *(a + 1));
                var (w, z) = (*b, *(b + 1));
                // The condition gives 1 when value is greater, else 0; subtracting 1 yields 0 or
                // -1 and OR 1 turns that into 1 or -1. For (2,5) against (2,3) the lines tie and 5
                // > 3, so (1 - 1) | 1 = 1; for (1,9) against (2,0) it is (0 - 1) | 1 = -1.
                return (x == w) && (y == z) ? (short)0 : (short)((x > w || (x == w && y > z) ? 1 : 0) - 1 | 1);
            }
        }

        /// <summary>
        /// Same result as the in overload, for callers passing copies.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), CLSCompliant(false)]
        public static unsafe short Compare(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            return (x == w) && (y == z) ? (short)0 : (short)((x > w || (x == w && y > z) ? 1 : 0) - 1 | 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe bool Equals(in Position value, in Position comparand)
        {
            fixed (Position* p = &value, q = &comparand)
            {
                ulong* a = (ulong*)p, b = (ulong*)q;
                var (x, y) = (*a, *(a + 1));
                var (w, z) = (*b, *(b + 1));
                return (x == w) && (y == z);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), CLSCompliant(false)]
        public static unsafe bool Equals(Position value, Position comparand)
        {
            ulong* a = (ulong*)&value, b = (ulong*)&comparand;
            var (x, y) = (*a, *(a + 1));
            var (w, z) = (*b, *(b + 1));
            return (x == w) && (y == z);
        }

        #endregion static Compare, Equals

        /// <summary>
        /// Moves to column 0 of the next line; wrapping the line past ulong.MaxValue throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void IncrementLine()
        {
            // Unchecked, so ulong.MaxValue wraps to 0, which is taken as the overflow signal.
            if (unchecked(++l) == ulong.MinValue)
                ThrowOverflowException(true);
            c = 0;
        }

        /// <summary>
        /// Compares only the line and ignores the column.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool LineEquals(in Position other) => l == other.l;

        public readonly int CompareTo(Position other) => Compare(in this, in other);

        /// <summary>
        /// A null argument sorts before any Position, so the result is 1; any non-Position object
        /// throws ArgumentException.
        /// </summary>
        public readonly int CompareTo(object? obj) => obj is Position other ? Compare(in this, in other) : obj is null ? 1 : throw new ArgumentException("Object must be of type Position.", nameof(obj));

        public readonly bool Equals(Position other) => l == other.l && c == other.c;

        public readonly override bool Equals(object? obj) => obj is Position other && Equals(other);

        public readonly override int GetHashCode() => HashCode.Combine(l, c);

        [SkipLocalsInit]
        public readonly override string ToString() => $"({l + 1},{c + 1})";
    }
}
