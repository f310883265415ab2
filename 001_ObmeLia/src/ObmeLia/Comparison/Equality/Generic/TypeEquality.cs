/*
 * Compares System.Type values under several notions of sameness. TypeEqualityComparer exposes four
 * singletons: operator ==, reference identity, COM type equivalence, and equality of
 * UnderlyingSystemType. ConvertibleTypeEqualityComparer maps both operands through Convert before
 * comparing or hashing them. GenericTypeDefinitionEqualityComparer uses this to reduce constructed
 * generics to their definition and passes the result to an inner TypeEqualityComparer, with lazily
 * created shared instances.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace ObmeLia.Comparison.Equality.Generic
{
    #region TypeEqualityComparer

    public abstract class TypeEqualityComparer : EqualityComparerBase<Type>
    {
        [MethodImpl(_AggressiveInlining)]
        public abstract override bool Equals(Type? a, Type? b);

        [MethodImpl(_AggressiveInlining)]
        public abstract override int GetHashCode(Type? a);

        /// <summary>
        /// Hides EqualityComparer&lt;Type&gt;.Default, so Default on this class returns the
        /// ==-based comparer.
        /// </summary>
        public new static TypeEqualityComparer Default
        {
            [MethodImpl(_AggressiveInlining)]
            get => _Default.Default;
        }

        public static TypeEqualityComparer RuntimeType
        {
            [MethodImpl(_AggressiveInlining)]
            get => Runtime.Default;
        }

        public static TypeEqualityComparer COMType
        {
            [MethodImpl(_AggressiveInlining)]
            get => COM.Default;
        }

        public static TypeEqualityComparer SystemType
        {
            [MethodImpl(_AggressiveInlining)]
            get => SystemTypeEqualityComparer.Default;
        }

        [MethodImpl(_AggressiveInlining)]
        protected TypeEqualityComparer() { }

        private sealed class _Default : TypeEqualityComparer
        {
            public static readonly _Default Default = new();

            [MethodImpl(_AggressiveInlining)]
            private _Default() { }

            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(Type? a, Type? b) => a == b;

            [MethodImpl(_AggressiveInlining)]
            public override int GetHashCode(Type? a) => a?.GetHashCode() ?? 0;


            /// <summary>
            /// A class test replaces the base's assignability check, so this comparer is equal only
            /// to instances of its own class.
            /// </summary>
            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(object o) => o is _Default;
        }

        /// <summary>
        /// Compares Type objects by reference identity and hashes them with
        /// RuntimeHelpers.GetHashCode, so the hash follows the same identity.
        /// </summary>
        private sealed class Runtime : TypeEqualityComparer
        {
            public static readonly Runtime Default = new();

            [MethodImpl(_AggressiveInlining)]
            private Runtime() { }

            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(Type? a, Type? b) => ReferenceEquals(a, b);

            [MethodImpl(_AggressiveInlining)]
            public override int GetHashCode(Type? a) => RuntimeHelpers.GetHashCode(a);

            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(object o) => o is Runtime;

        }

        private sealed class COM : TypeEqualityComparer
        {
            public static readonly COM Default = new();

            [MethodImpl(_AggressiveInlining)]
            private COM() { }

            /// <summary>
            /// The same instance is equal at once. Otherwise both operands must be non-null and
            /// IsEquivalentTo must hold, which lets distinct but equivalent types match.
            /// </summary>
            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(Type? a, Type? b)
                => ReferenceEquals(a, b) || (a is not null && b is not null && a.IsEquivalentTo(b));

            /// <summary>
            /// Hashing by FullName gives equivalent types that share a full name the same hash.
            /// Types with a null FullName, and null itself, hash to 0.
            /// </summary>
            [MethodImpl(_AggressiveInlining), SkipLocalsInit]
            public override int GetHashCode(Type? a)
                => a?.FullName?.GetHashCode() ?? 0;

            [MethodImpl(_AggressiveInlining)]
            public override bool Equals(object o) => o is COM;
        }
    }
    #endregion

    #region ConvertibleTypeEqualityComparer

    public abstract class ConvertibleTypeEqualityComparer : TypeEqualityComparer
    {
        [return: MaybeNull]
        public abstract Type Convert(Type? a);

        protected abstract bool EqualsImpl(Type? a, Type? b);

        protected abstract int GetHashCodeImpl(Type? a);

        [MethodImpl(_AggressiveInlining)]
        protected ConvertibleTypeEqualityComparer() : base() { }

        #region IEquality impl.
        /// <summary>
        /// The same instance, or two nulls, match without calling Convert, and a single null gives
        /// false. Only two non-null types reach Convert and EqualsImpl, so types that are equal
        /// after conversion also hash alike, as long as the Impl methods agree.
        /// </summary>
        public override bool Equals(Type? a, Type? b)
        => ReferenceEquals(a, b)
        || a is not null && b is not null && EqualsImpl(Convert(a), Convert(b));

        /// <summary>
        /// Null reaches Convert here too. Both converters shown return null for it, and the hash
        /// implementations shown map null to 0.
        /// </summary>
        public override int GetHashCode(Type? a) => GetHashCodeImpl(Convert(a));

        #endregion
    }
    #endregion

    #region SystemTypeEqualityComparer

    /// <summary>
    /// Compares types by their UnderlyingSystemType using ==, so a Type whose UnderlyingSystemType
    /// is another type counts as equal to that type.
    /// </summary>
    internal sealed class SystemTypeEqualityComparer : ConvertibleTypeEqualityComparer
    {
        public new static readonly SystemTypeEqualityComparer Default = new();

        [MethodImpl(_AggressiveInlining)]
        private SystemTypeEqualityComparer() : base() { }

        #region ConvertibleTypeEqualityComparer impl.
        [MethodImpl(_AggressiveInlining)]
        [return: MaybeNull]
        public sealed override Type Convert(Type? a)
        => a?.UnderlyingSystemType;

        [MethodImpl(_AggressiveInlining)]
        protected sealed override bool EqualsImpl(Type? a, Type? b)
        => a == b;

        [MethodImpl(_AggressiveInlining)]
        protected sealed override int GetHashCodeImpl(Type? a)
        => a?.GetHashCode() ?? 0;
        #endregion

        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object o) => o is SystemTypeEqualityComparer;
    }
    #endregion

    #region GenericTypeDefinitionEqualityComparer

    /// <summary>
    /// Treats constructed generic types as their generic definition and compares and hashes the
    /// definitions with an inner TypeEqualityComparer. Example: List&lt;int&gt; and
    /// List&lt;string&gt; both convert to List&lt;&gt;, so they are equal and hash alike.
    /// </summary>
    public sealed class GenericTypeDefinitionEqualityComparer : ConvertibleTypeEqualityComparer
    {
        /// <summary>
        /// Lazily filled caches for the four shared instances, one for each built-in inner
        /// comparer.
        /// </summary>
        private static GenericTypeDefinitionEqualityComparer? _default;
        private static GenericTypeDefinitionEqualityComparer? runtime;
        private static GenericTypeDefinitionEqualityComparer? com;
        private static GenericTypeDefinitionEqualityComparer? system;

        public new static GenericTypeDefinitionEqualityComparer Default
        {
            [SkipLocalsInit]
            get
            {
                // The first CompareExchange swaps null for null, so it only reads the field
                // atomically. If that read is null, the second call installs a new instance only
                // while the field is still null, and a thread that loses the race drops its
                // instance. Reading through the ref afterwards returns the stored instance.
                ref var o = ref _default;
                _ = Interlocked.CompareExchange(ref o, null, null)
                ?? Interlocked.CompareExchange(ref o, new(TypeEqualityComparer.Default), null);
                return o;
            }
        }

        public static GenericTypeDefinitionEqualityComparer RuntimeType
        {
            [SkipLocalsInit]
            get
            {
                ref var o = ref runtime;
                _ = Interlocked.CompareExchange(ref o, null, null)
                ?? Interlocked.CompareExchange(ref o, new(TypeEqualityComparer.RuntimeType), null);
                return o;
            }
        }

        public static GenericTypeDefinitionEqualityComparer COMType
        {
            [SkipLocalsInit]
            get
            {
                ref var o = ref com;
                _ = Interlocked.CompareExchange(ref o, null, null)
                ?? Interlocked.CompareExchange(ref o, new(TypeEqualityComparer.COMType), null);
                return o;
            }
        }

        public static GenericTypeDefinitionEqualityComparer SystemType
        {
            [SkipLocalsInit]
            get
            {
                ref var o = ref system;
                _ = Interlocked.CompareExchange(ref o, null, null)
                ?? Interlocked.CompareExchange(ref o, new(TypeEqualityComparer.SystemType), null);
                return o;
            }
        }

        private readonly TypeEqualityComparer comparer;

        [MethodImpl(_AggressiveInlining)]
        public GenericTypeDefinitionEqualityComparer() : base()
            => comparer = TypeEqualityComparer.Default;

        /// <summary>
        /// A null argument falls back to the ==-based TypeEqualityComparer.Default.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public GenericTypeDefinitionEqualityComparer(TypeEqualityComparer comparer = null) : base()
            => this.comparer = comparer ?? TypeEqualityComparer.Default;

        public TypeEqualityComparer Comparer
        {
            [MethodImpl(_AggressiveInlining)]
            get => comparer;
        }

        #region ConvertibleTypeEqualityComparer impl.
        /// <summary>
        /// Only constructed generics are mapped: Dictionary&lt;string,int&gt; becomes
        /// Dictionary&lt;,&gt;, while non-generic types, open definitions and null pass through
        /// unchanged.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public sealed override Type Convert(Type? a)
        {
            return a is not null && a.IsConstructedGenericType
                 ? a.GetGenericTypeDefinition()
                 : a;
        }

        protected sealed override bool EqualsImpl(Type? a, Type? b)
        => comparer.Equals(a, b);

        protected sealed override int GetHashCodeImpl(Type? a)
        => comparer.GetHashCode(a);
        #endregion

        /// <summary>
        /// Two instances are equal when their inner comparers are. Each built-in inner singleton
        /// equals only its own class, so for example every instance built on RuntimeType is equal.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override bool Equals(object o)
        => o is GenericTypeDefinitionEqualityComparer r && comparer.Equals(r.comparer);

        /// <summary>
        /// The built-in inner comparers inherit GetHashCode() from EqualityComparerBase&lt;T&gt;,
        /// which hashes the class name, so instances that are equal here also share this hash.
        /// </summary>
        [MethodImpl(_AggressiveInlining)]
        public override int GetHashCode()
           => GetType().Name.GetHashCode() * 1610612741 ^ comparer.GetHashCode();
    }
    #endregion
}
