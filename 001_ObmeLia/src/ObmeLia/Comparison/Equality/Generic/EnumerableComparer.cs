/*
 * Compares sequences element by element and hashes them, in a generic form for IEnumerable<T> and
 * an object-based form for non-generic IEnumerable. Each public entry turns a caller's comparer,
 * delegate or null into a plain equality or hash delegate, then hands it to a private loop.
 * Equality walks both enumerators in lockstep. Hashing feeds each element's hash into a HashCode
 * and stops after a threshold count, unless the threshold is -1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Collections;

namespace ObmeLia.Comparison.Equality.Generic
{
    public static partial class EnumerableComparer<T>
    {
        /// <summary>
        /// Passing -1 as the threshold makes the hash loop consume the whole sequence. Both hash
        /// loops test for it through EnumerableComparer.InfiniteThreshold, which is copied from
        /// this constant.
        /// </summary>
        public const int InfiniteThreshold = -1;

        /// <summary>
        /// By default only the first eight elements are hashed, so sequences that share those eight
        /// elements hash alike even when they differ later; equality still checks every element.
        /// </summary>
        public const int DefaultThreshold = 8;

        #region  Default Functions

        /// <summary>
        /// A null delegate falls back to EqualityComparer&lt;T&gt;.Default.Equals bound as a
        /// delegate, so the private loops are never handed a null function.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static EqualityFunc<T> GetEqualityFuncOrDefault(EqualityFunc<T>? equality = null)
            => equality ?? EqualityComparer<T>.Default.Equals;

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static HashCodeFunc<T> GetHashCodeFuncOrDefault(HashCodeFunc<T>? gethashCode = null)
            => gethashCode ?? EqualityComparer<T>.Default.GetHashCode;

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static EqualityFunc<T> GetEqualityFuncOrDefault(IEqualityComparer<T>? comparer = null)
            => (comparer ?? EqualityComparer<T>.Default).Equals;

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static HashCodeFunc<T> GetHashCodeFuncOrDefault(IEqualityComparer<T>? comparer = null)
            => (comparer ?? EqualityComparer<T>.Default).GetHashCode;

        #endregion

        #region SequenceEqual

        /// <summary>
        /// The same instance, including two nulls, is equal at once, and a single null side is
        /// unequal. Only two distinct non-null sequences get enumerated.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public static bool SequenceEqual(
            IEnumerable<T>?      a,
            IEnumerable<T>?      b,
            IEqualityComparer<T> comparer = null
            ) => ReferenceEquals(a, b)
              || a is not null && b is not null && _SequenceEqual(a, b, GetEqualityFuncOrDefault(comparer));

        [MethodImpl(_AggressiveInlining)]
        public static bool SequenceEqual(
            IEnumerable<T>? a,
            IEnumerable<T>? b,
            EqualityFunc<T> equality = null
            ) => ReferenceEquals(a, b)
              || a is not null && b is not null && _SequenceEqual(a, b, GetEqualityFuncOrDefault(equality));

        #endregion

        #region SequenceHashCode

        /// <summary>
        /// A null sequence hashes to 0. The threshold limits how many leading elements contribute
        /// to the hash.
        /// </summary>
        public static int SequenceHashCode(
            IEnumerable<T>?      a,
            IEqualityComparer<T> comparer = null,
            int                  threshold = DefaultThreshold
            ) => _SequenceHashCode(a, threshold, GetHashCodeFuncOrDefault(comparer));

        public static int SequenceHashCode(
            IEnumerable<T>? a,
            HashCodeFunc<T> gethashCode = null,
            int             threshold = DefaultThreshold
            ) => _SequenceHashCode(a, threshold, GetHashCodeFuncOrDefault(gethashCode));

        #endregion

        #region Private implementation

        [SkipLocalsInit]
        private static bool _SequenceEqual(
            [DisallowNull] IEnumerable<T> a,
            [DisallowNull] IEnumerable<T> b,
            [DisallowNull] EqualityFunc<T> equality
            )
        {
            // The using blocks dispose both enumerators, even when the equality delegate throws.
            using (IEnumerator<T> a_e = a.GetEnumerator())
            using (IEnumerator<T> b_e = b.GetEnumerator())
            {
                while (a_e.MoveNext())
                {
                    // b must advance in step with a. If b runs out first or a pair differs, the
                    // result is false and nothing further is read.
                    if (!b_e.MoveNext() || !equality(a_e.Current, b_e.Current))
                    {
                        return false;
                    }
                }

                // a is exhausted here, so the sequences are equal only if b is too. Example: a =
                // [1,2] and b = [1,2,3] match on both pairs, then b moves to 3 and the result is
                // false.
                return !b_e.MoveNext();
            }
        }

        [SkipLocalsInit]
        private static int _SequenceHashCode(
            [AllowNull] IEnumerable<T> a,
            int threshold,
            [DisallowNull] HashCodeFunc<T> gethashCode
            )
        {
            // Only -1 and non-negative thresholds are accepted. Values of -2 and below go to the
            // Throw helper before the sequence is touched.
            if (threshold <= -2)
                Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1(nameof(threshold));

            // A null sequence returns 0 without enumerating, while an empty sequence still goes
            // through HashCode below.
            if (a is null) return 0;

            var hash = new HashCode();

            using var t = a.GetEnumerator();

            if (threshold == EnumerableComparer.InfiniteThreshold)
            {
                while (t.MoveNext())
                {
                    hash.Add(gethashCode(t.Current));
                }
            }
            else
            {
                // The counter is tested before MoveNext, so no element past the limit is pulled.
                // Example: with threshold 3 and five elements, the values 3, 2 and 1 each admit
                // one element, then 0 stops the loop after three hashes. With threshold 0 nothing
                // is hashed.
                while (threshold-- != 0 && t.MoveNext())
                {
                    hash.Add(gethashCode(t.Current));
                }
            }

            return hash.ToHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Object-based counterpart over non-generic IEnumerable. Its default is
    /// GenericEqualityComparer.Default, which handles nulls and then calls object.Equals.
    /// </summary>
    public static class EnumerableComparer
    {
        /// <summary>
        /// Reading these through EnumerableComparer&lt;object&gt; keeps one source of values for
        /// both classes; the generic class's constant values are the same for every T.
        /// </summary>
        public const int InfiniteThreshold = EnumerableComparer<object>.InfiniteThreshold;
        public const int DefaultThreshold = EnumerableComparer<object>.DefaultThreshold;

        #region  Default Functions

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static EqualityFunc<object> GetEqualityFuncOrDefault(IEqualityComparer? comparer = null)
        {
            return (comparer ?? GenericEqualityComparer.Default).Equals;
        }

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static EqualityFunc<object> GetEqualityFuncOrDefault(EqualityFunc<object>? equality = null)
            => equality ?? GenericEqualityComparer.Default.Equals;

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static HashCodeFunc<object> GetHashCodeFuncOrDefault(IEqualityComparer? comparer = null)
        {
            return (comparer ?? GenericEqualityComparer.Default).GetHashCode;
        }

        [MethodImpl(_AggressiveInlining)]
        [return: NotNull]
        public static HashCodeFunc<object> GetHashCodeFuncOrDefault(HashCodeFunc<object>? gethashCode = null)
            => gethashCode ?? GenericEqualityComparer.Default.GetHashCode;

        #endregion

        #region SequenceEqual

        [MethodImpl(_AggressiveInlining)]
        public static bool SequenceEqual(
            IEnumerable?       a,
            IEnumerable?       b,
            IEqualityComparer? comparer = null
            ) => ReferenceEquals(a, b)
              || a is not null && b is not null && _SequenceEqual(a, b, GetEqualityFuncOrDefault(comparer));

        [MethodImpl(_AggressiveInlining)]
        public static bool SequenceEqual(
            IEnumerable?          a,
            IEnumerable?          b,
            EqualityFunc<object>? equality = null
            ) => ReferenceEquals(a, b)
              || a is not null && b is not null && _SequenceEqual(a, b, GetEqualityFuncOrDefault(equality));

        #endregion

        #region SequenceHashCode
        public static int SequenceHashCode(
            IEnumerable?       a,
            IEqualityComparer? comparer = null,
            int                threshold = EnumerableComparer<object?>.DefaultThreshold
            ) => _SequenceHashCode(a, threshold, GetHashCodeFuncOrDefault(comparer));

        public static int SequenceHashCode(
            IEnumerable?          a,
            HashCodeFunc<object>? gethashCode = null,
            int                   threshold = EnumerableComparer<object?>.DefaultThreshold
            ) => _SequenceHashCode(a, threshold, GetHashCodeFuncOrDefault(gethashCode));
        #endregion

        #region Private implementation

        [SkipLocalsInit]
        private static bool _SequenceEqual(
            [DisallowNull] IEnumerable a,
            [DisallowNull] IEnumerable b,
            [DisallowNull] EqualityFunc<object> equality
            )
        {
            // Non-generic IEnumerator does not implement IDisposable, so try/finally with an
            // as-cast takes the place of using. An enumerator is disposed only when its type
            // implements IDisposable.
            IEnumerator a_e = a.GetEnumerator();
            try
            {
                IEnumerator b_e = b.GetEnumerator();
                // The nesting keeps a's enumerator disposed even when getting or walking b's
                // enumerator throws.
                try
                {
                    while (a_e.MoveNext())
                    {
                        // Elements are passed to the delegate as objects. The loop follows the
                        // same rules as the generic version: b must keep pace and every pair must
                        // match.
                        if (!b_e.MoveNext() || !equality(a_e.Current, b_e.Current))
                        {
                            return false;
                        }
                    }

                    return !b_e.MoveNext();
                }
                finally
                {
                    (b_e as IDisposable)?.Dispose();
                }
            }
            finally
            {
                (a_e as IDisposable)?.Dispose();
            }
        }

        [SkipLocalsInit]
        private static int _SequenceHashCode(
            [AllowNull] IEnumerable a,
            int threshold,
            [DisallowNull] HashCodeFunc<object> gethashCode
            )
        {
            if (threshold <= -2)
                Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1(nameof(threshold));

            if (a is null) return 0;

            var hash = new HashCode();

            IEnumerator t = a.GetEnumerator();
            try
            {
                if (threshold == EnumerableComparer.InfiniteThreshold)
                {
                    while (t.MoveNext())
                    {
                        hash.Add(gethashCode(t.Current));
                    }
                }
                else
                {
                    // The counting matches the generic loop: the limit is checked before MoveNext,
                    // so no extra element is consumed.
                    while (threshold-- != 0 && t.MoveNext())
                    {
                        hash.Add(gethashCode(t.Current));
                    }
                }
            }
            finally
            {
                (t as IDisposable)?.Dispose();
            }

            return hash.ToHashCode();
        }
        #endregion
    }
}
