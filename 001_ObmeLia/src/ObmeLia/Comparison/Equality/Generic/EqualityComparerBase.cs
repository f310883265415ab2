using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
    /// <summary>
    /// <see cref="EqualityComparerBase{T}"/> is a base class that helps implement that interfaces 
    /// <see cref="IEqualityComparer{T}"/> and <see cref="IEqualityComparer"/>.
    /// </summary>
    /// <remarks>
    /// 
    /// It needs to be subclassed in order to use it.
    /// 
    /// <para>
    /// Inheriting from <see cref="EqualityComparerBase{T}"/> has the advantage of returning true/false instead of
    /// throwing an exception in the <see cref="object.Equals(object)"/> method.
    /// </para>
    /// 
    /// </remarks>
    public abstract class EqualityComparerBase<T> : EqualityComparer<T>, IEqualityComparer<T>, IEqualityComparer
    {
        /// <summary>
        /// Determines whether two argument are equal based on the implementation.
        /// </summary>
        /// <param name="a">First argument to check for equality.</param>
        /// <param name="b">Second argument to check for equality.</param>
        /// <returns>True if equal, else false.</returns>
        public abstract override bool Equals(T? a, T? b);

        /// <inheritdoc/>
        public abstract override int GetHashCode([DisallowNull] T a);

        [MethodImpl(_AggressiveInlining)]
        protected EqualityComparerBase() { }

        #region IEqualityComparer impl.

        /// <summary>
        /// Same reference, including both null, is equal without checking the type, so two nulls
        /// never reach the cast below.
        /// </summary>
        bool IEqualityComparer.Equals(object a, object b)
        {
            if (a == b) return true;
            // Exactly one null is unequal rather than an error, even though null is not a T for
            // value types.
            if (a is null || b is null) return false;
            // A non-null argument that is not a T throws instead of returning false, so mixed-type
            // collections fail loudly here.
            if (a is not T || b is not T)
                Throw.ArgumentException_InvalidArgumentForComparison();
            return Equals((T)a, (T)b);
        }

        /// <summary>
        /// Null hashes to 0 and never reaches the typed GetHashCode, which disallows null.
        /// </summary>
        int IEqualityComparer.GetHashCode(object a)
        {
            if (a is not null)
            {
                if (a is T t) return GetHashCode(t);
                Throw.ArgumentException_InvalidArgumentForComparison();
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Comparers are equal when the other is this type or a subclass of it; the check is
        /// one-way, so a base instance may equal a derived one but not the reverse.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object? o)
            => o is not null && GetType().IsAssignableFrom(o.GetType());

        /// <summary>
        /// Hash is by type name only, so it stays consistent with the type-based Equals above.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override int GetHashCode()
            => GetType().Name.GetHashCode();
    }

    /// <summary>
    /// The TSelf parameter lets Equals test for the exact sealed comparer type without reflection.
    /// </summary>
    public abstract class EqualityComparerBase<T, TSelf> : EqualityComparerBase<T>
        where TSelf : EqualityComparerBase<T, TSelf>
    {
        [MethodImpl(_AggressiveInlining)]
        protected EqualityComparerBase() : base() { }

        /// <summary>
        /// Any instance of TSelf counts as equal, which holds because the comparers carry no state
        /// of their own.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object? o)
            => o is TSelf;
    }


    /// <summary>
    /// Non-generic variant over object; the explicit interface members below forward straight to
    /// the overrides, so subclasses decide null and type handling themselves.
    /// </summary>
    public abstract class EqualityComparerBase : EqualityComparerBase<object, EqualityComparerBase>, IEqualityComparer
    {
        public abstract override bool Equals(object? a, object? b);

        public abstract override int GetHashCode(object a);

        [MethodImpl(_AggressiveInlining)]
        protected EqualityComparerBase() : base() { }

        #region IEqualityComparer impl.

        bool IEqualityComparer.Equals(object a, object b) => Equals(a, b);
        int IEqualityComparer.GetHashCode(object a) => GetHashCode(a);

        #endregion
    }

    /// <summary>
    /// Same comparer equality rules as EqualityComparerBase, but the interface members keep the
    /// behavior inherited from EqualityComparer.
    /// </summary>
    public abstract class EqualityComparerBaseNotNull<T> : EqualityComparer<T>
    {
        [MethodImpl(_AggressiveInlining)]
        protected EqualityComparerBaseNotNull() : base() { }

        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object? o)
            => o is not null && GetType().IsAssignableFrom(o.GetType());

        [MethodImpl(_AggressiveInlining)]
        public override int GetHashCode()
           => GetType().Name.GetHashCode();
    }

    public abstract class EqualityComparerBaseNotNull<T, TSelf> : EqualityComparerBaseNotNull<T>
        where TSelf : EqualityComparerBaseNotNull<T, TSelf>
    {
        [MethodImpl(_AggressiveInlining)]
        protected EqualityComparerBaseNotNull() : base() { }

        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object? o)
            => o is TSelf;
    }
}
