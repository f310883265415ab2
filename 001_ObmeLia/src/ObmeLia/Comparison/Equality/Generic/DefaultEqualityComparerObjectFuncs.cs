using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Provides efficient object-specific functors for a given type <typeparamref name="T"/>.
/// </summary>
/// <typeparam name="T">The underlying type to get functors of.</typeparam>
/// <remarks>
/// This class provides performance for creating implementation of <see cref="Func{Object, Boolean}"/> and <see cref="Func{Object, Int32}"/>.
/// </remarks>
internal static class DefaultEqualityComparerObjectFuncs<T>
{
	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>
	/// and request <see cref="EqualityComparer{T}.Equals(T,T)"/> for a given value.
	/// </summary>
	public static readonly EqualityFunc<object?> Equality;
	/// <summary>
	/// Gets a method that can be used to efficiently invoke <see cref="EqualityComparer{T}.Default"/>
	/// and request <see cref="EqualityComparer{T}.GetHashCode(T)"/> for a given value.
	/// </summary>
	public static readonly HashCodeFunc<object?> HashCodeFunc;

	[SkipLocalsInit]
	static DefaultEqualityComparerObjectFuncs()
	{
		var cmpr = EqualityComparer<T>.Default;

		// The delegates bind through the non-generic IEqualityComparer, so they accept object and
		// match the object?-typed funcs.
		Equality = ((IEqualityComparer)cmpr).Equals;
		HashCodeFunc = ((IEqualityComparer)cmpr).GetHashCode;
	}
}
