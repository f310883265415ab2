using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
	/// <summary>Provides a base class for <seealso cref="IComparer{T}"/> implementations.</summary>
	/// <remarks>
	/// Provides implementations of the generic <see cref="IComparer{T}"/> interface. Does not define the singleton instances like <see cref="Comparer{T}"/> does.
	/// Suitable also for comparer instances that do not perform comparison based on just a single value but have multiple properties that are compared,
	/// e.g. <c>public class IntPointIntXYComparer : ComparerBase&lt;<see cref="Point"/>&lt;<see cref="int"/>&gt;&gt; { }</c>.
	/// </remarks>
	/// <typeparam name="T">Type to compare.</typeparam>
	public abstract class ComparerBase<T> : Comparer<T>, IComparer<T>, IComparer
	{
	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerBase()
		{
		}

		#region Comparer<T>
		/// <inheritdoc/>
		int IComparer.Compare(object a, object b)
		{
			// Null sorts before any non-null value and two nulls are equal, so the generic Compare
			// only ever receives non-null arguments from here.
			if (a is null)
			{
				return b is null ? 0 : -1;
			}

			if (b is null)
			{
				return 1;
			}

			// A value of another type throws an argument exception instead of failing in the cast.
			if (!(a is T) || !(b is T))
			{
				Throw.ArgumentException_InvalidArgumentForComparison();
			}

			return Compare((T)a, (T)b);
		}
		#endregion Comparer<T>

		/// <inheritdoc/>
		/// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object? o) => o is not null && GetType().IsAssignableFrom(o.GetType());

		/// <inheritdoc/>
		/// <summary> See <seealso cref="object.GetHashCode"/>.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() => GetType().Name.GetHashCode();
	#endregion Derived
	}

	/// <summary>Provides an optimized base class for quick implementation of self-typed comparer.</summary>
	public abstract class ComparerBase<T, TSelf> : ComparerBase<T> where TSelf : ComparerBase<T, TSelf>
	{
	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerBase() { }

		/// <inheritdoc/>
		/// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object? o) => o is TSelf;
	#endregion Derived
	}

	/// <summary>Provides a base class for <seealso cref="IComparer{T}"/> implementations, where the auto-generated <c>T</c> is <see cref="object"/>.</summary>
	public abstract class ComparerBase : ComparerBase<object, ComparerBase>, IComparer
	{
	#region Derived
		/// <inheritdoc/>
		public abstract override int Compare(object? a, object? b);

		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerBase() { }

		/// <inheritdoc/>
		int IComparer.Compare(object? a, object? b) => Compare(a, b);
	#endregion Derived
	}
}
