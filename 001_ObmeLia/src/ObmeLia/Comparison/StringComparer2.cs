using System;
using System.Runtime.CompilerServices;
using ObmeLia.Globalization;
using System.Diagnostics.CodeAnalysis;
using ObmeLia.Memory;

namespace ObmeLia.Comparison
{
    /// <summary>New string comparer options.</summary>
    internal abstract class StringComparer2 : System.StringComparer
    {
        #region Singletons
        /// <summary>Gets a <see cref='StringComparer2'/> object that performs an ordinal (case-sensitive) comparison.</summary>
        public static OrdinalStringComparer
            Default
        { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return Ordinal; } }
        /// <summary>Gets a <see cref='StringComparer2'/> object that performs an ordinal (case-sensitive) comparison.</summary>
        public static OrdinalStringComparer
            Ordinal
        { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return OrdinalStringComparer.Default; } }
        /// <summary>Gets a <see cref='StringComparer2'/> object that performs an ordinal (case-insensitive) comparison.</summary>
        public static OrdinalIgnoreCaseStringComparer
            OrdinalIgnoreCase
        { [MethodImpl(MethodImplOptions.AggressiveInlining)] get { return OrdinalIgnoreCaseStringComparer.Default; } }
        #endregion Singletons

        /// <summary>Gets a <see cref='StringComparer2'/> object that performs an ordinal (case-sensitive or case-insensitive) comparison.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static StringComparer2
            GetOrdinalComparer(bool ignoreCase)
        {
            // Both branches return one of the two shared singletons, so callers may cache the
            // result or compare it by reference.
            return ignoreCase ? OrdinalIgnoreCaseStringComparer.Default : OrdinalStringComparer.Default;
        }
        
        /// <summary>
        /// Only the nested sealed comparers below derive from this class, and each of them exposes
        /// a single Default instance.
        /// </summary>
        protected StringComparer2() { }

        #region Ordinal
        /// <summary>Represents an ordinal (case-sensitive) string comparer.</summary>
        public sealed class OrdinalStringComparer : StringComparer2
        {
            /// <summary>Defines the singleton instance of the comparer.</summary>
            public static readonly OrdinalStringComparer Default = new OrdinalStringComparer();

            /// <summary>
            /// The private constructor keeps Default the only instance, and Equals(object) treats
            /// every instance of this type as equal anyway.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private OrdinalStringComparer() { }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int Compare(string? x, string? y)
            {
                // This delegates to the platform ordinal comparer, so ordering and null handling
                // match StringComparer.Ordinal exactly, with null sorting first.
                return StringComparer.Ordinal.Compare(x, y);
            }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(string? x, string? y)
            {
                return StringComparer.Ordinal.Equals(x, y);
            }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int GetHashCode(string x)
            {
                // This must stay consistent with Equals(string, string), so both go to the same
                // platform comparer. String hashes are randomized per process in .NET, so the
                // value should not be persisted.
                return StringComparer.Ordinal.GetHashCode(x);
            }

            /// <inheritdoc/>
            /// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(object o) => o is OrdinalStringComparer;

            /// <inheritdoc/>
            /// <summary> See <seealso cref="object.GetHashCode"/>.</summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int GetHashCode() => nameof(OrdinalStringComparer).GetHashCode();
        }
        #endregion Ordinal


        #region OrdinalIgnoreCase
        /// <summary>Represents a string comparer that performs a case-insensitive, ordinal comparison.</summary>
        public sealed class OrdinalIgnoreCaseStringComparer : StringComparer2
        {
            /// <summary>Defines the singleton instance of the comparer.</summary>
            public static readonly OrdinalIgnoreCaseStringComparer Default = new OrdinalIgnoreCaseStringComparer();

            /// <summary>
            /// The private constructor keeps Default the only instance, and Equals(object) treats
            /// every instance of this type as equal anyway.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private OrdinalIgnoreCaseStringComparer() { }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int Compare(string? x, string? y)
            {
                // Case is ignored by ordinal case folding, not by culture rules.
                return StringComparer.OrdinalIgnoreCase.Compare(x, y);
            }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(string? x, string? y)
            {
                return StringComparer.OrdinalIgnoreCase.Equals(x, y);
            }

            /// <inheritdoc/>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int GetHashCode(string x)
            {
                // Strings that differ only in case must hash alike, so this cannot use the
                // case-sensitive hash.
                return StringComparer.OrdinalIgnoreCase.GetHashCode(x);
            }

            /// <inheritdoc/>
            /// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(object o) => o is OrdinalIgnoreCaseStringComparer;

            /// <inheritdoc/>
            /// <summary> See <seealso cref="object.GetHashCode"/>.</summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override int GetHashCode() => nameof(OrdinalIgnoreCaseStringComparer).GetHashCode();
        }
        #endregion OrdinalIgnoreCase
    }
}
