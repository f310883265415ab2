/*
 * The abstract base for path comparers. Its public Compare, Equals and GetHashCode deal with null
 * first, then normalize each path through ToComparableValueForComparison and pass the result to
 * the subclass's Impl method, so subclasses never see null. Default chooses between the ordinal
 * and the ordinal-ignore-case singletons according to whether the file system is case-sensitive.
 */
using ObmeLia.Extensions;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
    public abstract class PathComparer : ComparerEqualityComparerBase<string, PathComparer>
    {
        [return: NotNullIfNotNull("a")]
        public abstract string? ToComparableValue([AllowNull] string a);
        /// <summary>
        /// Takes a path that is never null and returns the string that the Impl methods will
        /// compare.
        /// </summary>
        private protected abstract string ToComparableValueForComparison([DisallowNull] string a);
        private protected abstract int CompareImpl([DisallowNull] string a, [DisallowNull] string b);
        private protected abstract bool EqualsImpl([DisallowNull] string a, [DisallowNull] string b);
        private protected abstract int GetHashCodeImpl([DisallowNull] string a);

        public static PathComparer Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                // This is read on each access. On a case-sensitive file system "a.txt" and "A.txt"
                // are different paths; otherwise they are equal.
                return PathX.IsFileSystemCaseSensitive ? PathComparer.Ordinal : PathComparer.OrdinalIgnoreCase;
            }
        }

        public static PathComparer OrdinalIgnoreCase
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return OrdinalIgnoreCasePathComparer.Default;
            }
        }

        public static PathComparer Ordinal
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return OrdinalPathComparer.Default;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected PathComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int Compare(string a, string b)
        {
            // Null sorts before any path: (null, null) gives 0 and (null, "x") gives -1.
            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null) ? 0 : -1;
            }
            if (ReferenceEquals(b, null))
            {
                return 1;
            }
            return CompareImpl(ToComparableValueForComparison(a), ToComparableValueForComparison(b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(string a, string b)
        {
            // Equal references, including two nulls, are equal without any normalization work.
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                return false;
            }
            // Both sides are normalized first, so two different spellings that normalize to the
            // same full path can still be equal.
            return EqualsImpl(ToComparableValueForComparison(a), ToComparableValueForComparison(b));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(string a)
        {
            if (ReferenceEquals(a, null))
            {
                // Null hashes to 0 without calling the subclass.
                return 0;
            }
            return GetHashCodeImpl(ToComparableValueForComparison(a));
        }
    }
}
