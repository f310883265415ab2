using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Provides efficient functors for a given type <typeparamref name="T"/>.
/// </summary>
/// <typeparam name="T">The type to get functors of.</typeparam>
/// <remarks>
/// This class provides performance for creating implementation of <see cref="Func{T, Boolean}"/> and <see cref="Func{T, Int32}"/>.
/// </remarks>
internal static class DefaultEqualityComparerFuncs<T>
{
	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>
	/// and request <see cref="EqualityComparer{T}.Equals(T,T)"/> for a given value.
	/// </summary>
	public static EqualityFunc<T> Equality
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => Funcs.Equality;
	}

	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>
	/// and request <see cref="EqualityComparer{T}.GetHashCode(T)"/> for a given value.
	/// </summary>
	public static HashCodeFunc<T> HashCodeFunc
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => Funcs.HashCodeFunc;
	}

	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>
	/// and request <see cref="EqualityComparer{T}.Equals(T,T)"/> for a given value.
	/// </summary>
	/// <remarks>This implementation honors the <see langword="in"/> parameter pattern (readonly references).</remarks>
	public static ValueEquality<T> ValueEquality
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => ValueFuncs.Equality;
	}

	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>.
	/// and request <see cref="EqualityComparer{T}.GetHashCode(T)"/> for a given value.
	/// </summary>
	/// <remarks>This implementation honors the <see langword="in"/> parameter pattern (readonly references).</remarks>
	public static ValueHashCodeFunc<T> ValueHashCodeFunc
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => ValueFuncs.HashCodeFunc;
	}

	/// <summary>
	/// This sits in a nested class so the delegates are built on first access only, once for each
	/// T.
	/// </summary>
	private static class Funcs
	{
		public static readonly EqualityFunc<T> Equality;
		public static readonly HashCodeFunc<T> HashCodeFunc;

		[SkipLocalsInit]
		static Funcs()
		{
			var cmpr = System.Collections.Generic.EqualityComparer<T>.Default;

			// The method group binds to EqualityComparer<T>.Default captured here, so later calls
			// go straight to it.
			Equality = cmpr.Equals;
			HashCodeFunc = cmpr.GetHashCode;
		}
	}

	/// <summary>
	/// A separate holder, so callers that use only the in-parameter delegates never initialize
	/// Funcs.
	/// </summary>
	private static class ValueFuncs
	{
		public static readonly ValueEquality<T> Equality;
		public static readonly ValueHashCodeFunc<T> HashCodeFunc;

		[SkipLocalsInit]
		static ValueFuncs()
		{
			// The static methods are wrapped because Default.Equals has no in-parameter signature
			// to bind to directly.
			Equality = Equals;
			HashCodeFunc = GetHashCode;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool Equals(in T a, in T b)
		{
			return System.Collections.Generic.EqualityComparer<T>.Default.Equals(a, b);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int GetHashCode(in T a)
		{
			return System.Collections.Generic.EqualityComparer<T>.Default.GetHashCode(a);
		}
	}
}
