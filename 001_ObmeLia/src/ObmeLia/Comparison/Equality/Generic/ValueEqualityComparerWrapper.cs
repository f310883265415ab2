using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Wraps an arbitrary <see cref="IEqualityComparer{T}"/> instance to provide
/// implementations for <see cref="ValueEquality{T}"/> and <see cref="ValueHashCodeFunc{T}"/>.
/// </summary>
/// <typeparam name="T">The method or delegate type describing the object/value to hash.</typeparam>
internal sealed class ValueEqualityComparerWrapper<T> : EqualityComparerBase<T, ValueEqualityComparerWrapper<T>>
{
	private readonly IEqualityComparer<T> comparer;

	/// <summary>
	/// Creates a new instance of <see cref="ValueEqualityComparerWrapper{T}"/>
	/// given an <see cref="IEqualityComparer{T}"/> instance.
	/// </summary>
	/// <param name="comparer">The <see cref="IEqualityComparer{T}"/> instance to wrap. If null, <see cref="EqualityComparer{T}.Default"/> is used.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public ValueEqualityComparerWrapper(IEqualityComparer<T>? comparer)
	{
		// Null falls back to the default comparer, so the comparer field is never null.
		this.comparer = comparer ?? EqualityComparer<T>.Default;
	}

	/// <summary>
	/// Creates a <see cref="ValueEquality{T}"/> instance given an <see cref="IEqualityComparer{T}"/> instance.
	/// </summary>	
	/// <param name="comparer">The <see cref="IEqualityComparer{T}"/> instance to wrap. If null, <see cref="EqualityComparer{T}.Default"/> is used.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ValueEquality<T> CreateEquality(IEqualityComparer<T>? comparer)
	{
		// A null comparer reuses the cached default delegate instead of allocating a wrapper.
		if (comparer is not null)
		{
			// Each call allocates a new wrapper, so the delegates returned are never
			// reference-equal to each other.
			return new ValueEqualityComparerWrapper<T>(comparer).Equals;
		}

		return DefaultEqualityComparerFuncs<T>.ValueEquality;
	}

	/// <summary>
	/// Creates a <see cref="ValueHashCodeFunc{T}"/> instance given an <see cref="IEqualityComparer{T}"/> instance.
	/// </summary>	
	/// <param name="comparer">The <see cref="IEqualityComparer{T}"/> instance to wrap. If null, <see cref="EqualityComparer{T}.Default"/> is used.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static ValueHashCodeFunc<T> CreateHashCodeFunc(IEqualityComparer<T>? comparer)
	{
		if (comparer is not null)
		{
			// Same as CreateEquality: a new wrapper per call unless the comparer is null.
			return new ValueEqualityComparerWrapper<T>(comparer).GetHashCode;
		}

		return DefaultEqualityComparerFuncs<T>.ValueHashCodeFunc;
	}

	/// <summary>
	/// Provides the <see cref="IEqualityComparer{T}"/> instance backing this instance.
	/// </summary>
	public IEqualityComparer<T> Comparer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => comparer;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool Equals(in T a, in T b)
	{
		return comparer.Equals(a, b);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public int GetHashCode(in T a)
	{
		return comparer.GetHashCode(a);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool Equals(T a, T b)
	{
		return comparer.Equals(a, b);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode(T a)
	{
		return comparer.GetHashCode(a);
	}
}
