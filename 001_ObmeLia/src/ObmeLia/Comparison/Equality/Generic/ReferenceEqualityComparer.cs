/*
 * Compares class instances by identity only, ignoring any Equals or GetHashCode overrides. There
 * is one shared instance per T, plus an object instance exposed by the static holder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
    public sealed class ReferenceEqualityComparer<T>
        : EqualityComparerBase<T, ReferenceEqualityComparer<T>>, IEqualityComparer<T>, IEqualityComparer where T : class
    {
        public static readonly ReferenceEqualityComparer<T> Default = new();

        [MethodImpl(_AggressiveInlining)]
        private ReferenceEqualityComparer() { }

        #region IEquality impl.

        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(T? a, T? b) => a == b;

        /// <summary>
        /// RuntimeHelpers.GetHashCode returns the identity hash, which agrees with == even for
        /// types that override GetHashCode.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override int GetHashCode(T? a) => RuntimeHelpers.GetHashCode(a);

        #endregion

        #region IEqualityComparer impl.

        /// <summary>
        /// This replaces the base explicit implementation, so non-generic callers may pass objects
        /// of any type rather than sending non-T arguments to the Throw helper.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        bool IEqualityComparer.Equals(object? a, object? b) => a == b;

        [MethodImpl(_AggressiveInlining)]
        int IEqualityComparer.GetHashCode(object? a) => RuntimeHelpers.GetHashCode(a);

        #endregion
    }

    public static class ReferenceEqualityComparer
    {
        public static ReferenceEqualityComparer<object> Default
        {
            [MethodImpl(_AggressiveInlining)]
            get => ReferenceEqualityComparer<object>.Default;
        }
    }
}
