using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Provides a comparer instance based on a given key functor selector <typeparamref name="T"/>.
/// </summary>
/// <typeparam name="T">The method or delegate type describing the object/value to hash.</typeparam>
[Serializable]
internal sealed class FunctorEqualityComparer<T> : EqualityComparer<T>
{
	/// <summary>
	/// Gets a default value of <see cref="FunctorEqualityComparer{T}"/>.
	/// </summary>
	private static FunctorEqualityComparer<T>? _Default;

	public static FunctorEqualityComparer<T> Default
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		get
		{
			// The ref local refers to the static field itself, so CompareExchange publishes into
			// it.
			ref var defaultComparer = ref _Default;
			if (defaultComparer is null)
			{
				// A race may build several instances; only the first one stored survives, and
				// every caller reads the stored value.
				Interlocked.CompareExchange(ref defaultComparer, new FunctorEqualityComparer<T>(), null);
			}
			return defaultComparer;
		}
	}

	private readonly EqualityFunc<T> equality;
    private readonly HashCodeFunc<T> hashCodeFunc;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private FunctorEqualityComparer()
    {
        equality = DefaultEqualityComparerFuncs<T>.Equality;
        hashCodeFunc = DefaultEqualityComparerFuncs<T>.HashCodeFunc;
    }

	/// <summary>
	/// Creates a new comparer based on the given <paramref name="equality"/> and <see cref="EqualityComparer{T}.Default"/> <see cref="ValueHashCodeFunc{T}"/>.
	/// </summary>
	/// <param name="equality">The equality function.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FunctorEqualityComparer(EqualityFunc<T>? equality)
    {
        // A null delegate falls back to the EqualityComparer<T>.Default function, so neither field
        // is ever null.
        this.equality = equality ?? DefaultEqualityComparerFuncs<T>.Equality;
        hashCodeFunc = DefaultEqualityComparerFuncs<T>.HashCodeFunc;
    }

    /// <summary>
    /// Creates a new comparer based on the given <paramref name="hashCodeFunc"/> and <see cref="EqualityComparer{T}.Default"/> <see cref="ValueEquality{T}"/>.
    /// </summary>
    /// <param name="hashCodeFunc">The hash code function.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FunctorEqualityComparer(HashCodeFunc<T>? hashCodeFunc)
    {
        this.hashCodeFunc = hashCodeFunc ?? DefaultEqualityComparerFuncs<T>.HashCodeFunc;
        equality = DefaultEqualityComparerFuncs<T>.Equality;
    }

    /// <summary>
    /// Creates a new comparer based on the given <paramref name="equality"/> and <paramref name="hashCodeFunc"/>.
    /// </summary>
    /// <param name="equality">The equality function.</param>
    /// <param name="hashCodeFunc">The hash code function.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FunctorEqualityComparer(EqualityFunc<T>? equality, HashCodeFunc<T>? hashCodeFunc)
    {
        this.equality = equality ?? DefaultEqualityComparerFuncs<T>.Equality;
        this.hashCodeFunc = hashCodeFunc ?? DefaultEqualityComparerFuncs<T>.HashCodeFunc;
    }

	/// <summary>
	/// Creates a new comparer based on the given <paramref name="equality"/> and <paramref name="hashCodeFunc"/>.
	/// </summary>
	/// <remarks>
	/// Delegates <paramref name="equality"/> and <paramref name="hashCodeFunc"/> must be of <see cref="EqualityFunc{T}"/> and <see cref="HashCodeFunc{T}"/> respective;
	/// otherwise this method would throw an <see cref="ArgumentException"/>.
	///
	/// - If <paramref name="hashCodeFunc"/> is <see langword="null"/>, then <see cref="DefaultEqualityComparerFuncs{T}.HashCodeFunc"/> is used instead.
	/// - If <paramref name="equality"/> is also <see langword="null"/>, then <see cref="DefaultEqualityComparerFuncs{T}.Equality"/> is used instead.
	/// </remarks>
	/// <param name="equality">The equality function.</param>
	/// <param name="hashCodeFunc">The hash code function.</param>
	/// <exception cref="ArgumentException">The argument is null or safe conversion fails.</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public FunctorEqualityComparer(Delegate? equality, Delegate? hashCodeFunc)
    {
        // A delegate of the exact type is used as it is. Any other delegate type is rebound to the
        // same target and method, and throws on a signature mismatch.
        this.equality = equality is null
			? DefaultEqualityComparerFuncs<T>.Equality
			: equality as EqualityFunc<T> ??
				Unsafe.As<EqualityFunc<T>>(Delegate.CreateDelegate(TypeOf<EqualityFunc<T>>.Value, equality.Target, equality.Method, throwOnBindFailure: true));
		
        this.hashCodeFunc = hashCodeFunc is null
			? DefaultEqualityComparerFuncs<T>.HashCodeFunc
			: hashCodeFunc as HashCodeFunc<T> ??
				Unsafe.As<HashCodeFunc<T>>(Delegate.CreateDelegate(TypeOf<HashCodeFunc<T>>.Value, hashCodeFunc.Target, hashCodeFunc.Method, throwOnBindFailure: true));
    }

	/// <summary>
	/// Gets the <see cref="EqualityFunc{T}"/> used to determine equality.
	/// </summary>
	public EqualityFunc<T> CompareFunction
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => equality;
	}
	
	/// <summary>
	/// Gets the <see cref="HashCodeFunc{T}"/> used to determine a hash code.
	/// </summary>
	public HashCodeFunc<T> HashCodeFunction
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => hashCodeFunc;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool Equals(T a, T b)
    {
        return equality(a, b);
    }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode(T a)
    {
        return hashCodeFunc(a);
    }

	/// <summary>
	/// Determines whether the specified instance is a <see cref="FunctorEqualityComparer{T}"/>
	/// with an equivalent function, <paramref name="o"/>.
	/// </summary>
	/// <param name="o">The object to compare.</param>
	/// <returns>
	/// <see langword="true"/> if the specified object is a <see cref="FunctorEqualityComparer{T}"/> with the same
	/// behaviour as the current instance; otherwise <see langword="false"/>.
	/// </returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool Equals(object? o)
    {
        // Equal only when both delegates are equal, meaning same target and method, not merely
        // equal behaviour.
        return o is FunctorEqualityComparer<T> comparer
			&& equality == comparer.equality
			&& hashCodeFunc == comparer.hashCodeFunc;
    }

	/// <summary>
	/// Returns a semi-unique hash code for the behaviour of this instance.
	/// </summary>
	/// <returns>A hash code.</returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode()
    {
		unchecked
		{
        	// The multiplier keeps a comparer whose equality and hash delegates are swapped from
        	// sharing a hash.
        	return equality.GetHashCode() * 0x60000005 ^ hashCodeFunc.GetHashCode();
		}
    }
}
