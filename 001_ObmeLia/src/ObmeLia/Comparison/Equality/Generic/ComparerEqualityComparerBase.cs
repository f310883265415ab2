using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace ObmeLia.Comparison.Equality.Generic
{
	/// <summary>Provides a base class for <seealso cref="IComparer{T}"/> and <seealso cref="IEqualityComparer{T}"/> implementations.</summary>
	/// <remarks>
	/// Provides implementations of the <see cref="IComparer{T}"/> and <see cref="IEqualityComparer{T}"/> partially generic interfaces. Does not define two singleton
	/// instances, one for the generic interface and one for the nongeneric one, like <see cref="EqualityComparer{T}"/> does. Suitable also for comparer-equality comparer
	/// instances that do not perform comparison/equality based on just a single value but have multiple properties that are compared, e.g.
	/// <c>public class IntPoint2DComparer : ComparerEqualityComparerBase&lt;<see cref="Point{Int32}"/>&gt; { }</c>.
	/// </remarks>
	public abstract class ComparerEqualityComparerBase<T> : IComparer<T>, IEqualityComparer<T>, IComparer, IEqualityComparer
	{
	#region Operations
		/// <inheritdoc/>
		public abstract int Compare(T a, T b);

		/// <inheritdoc/>
		public abstract bool Equals(T a, T b);

		/// <inheritdoc cref="IEqualityComparer.GetHashCode(object?)"/>
		public abstract int GetHashCode([DisallowNull] T a);
	#endregion #Operations

	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerEqualityComparerBase() { }

		#region IComparer<T>, IEqualityComparer<T>
		/// <summary>
		/// Null sorts before any non-null value and two nulls are equal, so the generic Compare
		/// only ever receives non-null arguments from here.
		/// </summary>
		int IComparer.Compare(object a, object b)
		{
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

		bool IEqualityComparer.Equals(object a, object b)
		{
			// On object operands this is a reference test, so boxed value types fall through to
			// the typed Equals.
			if (a == b)
			{
				return true;
			}

			if (a is null || b is null)
			{
				return false;
			}

			if (!(a is T) || !(b is T))
			{
				Throw.ArgumentException_InvalidArgumentForComparison();
			}

			return Equals((T)a, (T)b);
		}

		int IEqualityComparer.GetHashCode(object a)
		{
			// Null hashes to 0, so GetHashCode(T) never receives null from here.
			if (!(a is null))
			{
				if (!(a is T))
				{
					Throw.ArgumentException_InvalidArgumentForComparison();
				}

				return GetHashCode((T)a);
			}

			return 0;
		}
		#endregion IComparer<T>, IEqualityComparer<T>
		

		/// <summary>Returns a value indicating when the first equal value in a given array.</summary>
		[SkipLocalsInit]
		public virtual int IndexOf(T[] array, T? value, int startIndex, int count)
		{
			if (array is null)
			{
				Throw.ArgumentNullException(ThrowArg.array);
			}

			// No test against the array length is made here, so callers must keep startIndex
			// through startIndex + count - 1 inside the array. A count of 0 returns -1.
			for (int i = startIndex, end = startIndex + count; (uint)i < (uint)end; ++i)
			{
				if (Equals(Unsafe.Get(array, i), value))
				{
					return i;
				}
			}

			return -1;
		}
		
		/// <summary>Returns a value indicating when the last equal value in a given array.</summary>
		[SkipLocalsInit]
		public virtual int LastIndexOf(T[] array, T? value, int startIndex, int count)
		{
			if (array is null)
			{
				Throw.ArgumentNullException(ThrowArg.array);
			}

			// The search runs backward over count elements ending at startIndex. For example,
			// startIndex 9 and count 4 checks 9, 8, 7 and 6.
			for (int i = startIndex, end = startIndex - count + 1; i >= 0 && (uint)i >= (uint)end; --i)
			{
				if (Equals(Unsafe.Get(array, i), value))
				{
					return i;
				}
			}

			return -1;
		}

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

	/// <summary>
	/// <inheritdoc cref="ComparerEqualityComparerBase{T}" path="/summary"/> Suitable for quick implementation of self-typed comparer-equality comparer classes,
	/// e.g. <c>public class IntComparer : ComparerEqualityComparerBase&lt;<see cref="int"/>, <see cref="IntComparer">IntComparer</see>&gt; { }</c>.
	/// </summary>
	public abstract class ComparerEqualityComparerBase<T, TSelf> : ComparerEqualityComparerBase<T> where TSelf : ComparerEqualityComparerBase<T, TSelf>
	{
	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerEqualityComparerBase() { }

		/// <inheritdoc/>
		/// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object? o) => o is TSelf;
	#endregion Derived
	}
}
