/*
 * Turns a runtime Type into the default equality machinery for that type. Each public method
 * closes one private generic method over the given type by reflection, invokes it, and returns its
 * result as a non-generic IEqualityComparer or as object-typed delegates. The generic definitions
 * are looked up once, when the class initializes. The per-type instantiation and invocation happen
 * again on every call, since nothing here caches them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// An internal wrapper class for working with <see cref="EqualityComparer{T}"/> behaviour.
/// </summary>
internal static class EqualityComparerXX
{
	/// <summary>
	/// The byte instantiation only serves to obtain a delegate, and GetGenericMethodDefinition
	/// strips it back to the open GetDefault&lt;T&gt;, so any type can be substituted later.
	/// </summary>
	private static readonly MethodInfo GetDefault_GenericMethodDefinition = ((Func<IEqualityComparer>)GetDefault<byte>).Method.GetGenericMethodDefinition();
	private static readonly MethodInfo GetDefaultEquality_GenericMethodDefinition = ((Func<EqualityFunc<object?>>)GetDefaultEquality<byte>).Method.GetGenericMethodDefinition();
	private static readonly MethodInfo GetDefaultHashCodeFunc_GenericMethodDefinition = ((Func<HashCodeFunc<object?>>)GetDefaultHashCodeFunc<byte>).Method.GetGenericMethodDefinition();

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static T InvokeGenericMethodDefinition<T>(MethodInfo m, Type type) where T : class
	{
		// Closes the open definition over type, e.g. GetDefault<T> with typeof(string) becomes
		// GetDefault<string>; the static, parameterless target is invoked with a null instance and
		// no arguments.
		var method = m.MakeGenericMethod(type);
		return (T)method.Invoke(null, null)!;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static IEqualityComparer GetDefault(Type type)
	{
		return InvokeGenericMethodDefinition<IEqualityComparer>(GetDefault_GenericMethodDefinition, type);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static EqualityFunc<object?> GetDefaultEquality(Type type)
	{
		return InvokeGenericMethodDefinition<EqualityFunc<object?>>(GetDefaultEquality_GenericMethodDefinition, type);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static HashCodeFunc<object?> GetDefaultHashCodeFunc(Type type)
	{
		return InvokeGenericMethodDefinition<HashCodeFunc<object?>>(GetDefaultHashCodeFunc_GenericMethodDefinition, type);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static IEqualityComparer GetDefault<T>()
	{
		return EqualityComparer<T>.Default;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static EqualityFunc<object?> GetDefaultEquality<T>()
	{
		return DefaultEqualityComparerObjectFuncs<T>.Equality;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static HashCodeFunc<object?> GetDefaultHashCodeFunc<T>()
	{
		return DefaultEqualityComparerObjectFuncs<T>.HashCodeFunc;
	}
}
