using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
	/// <summary>Provides a base class for <seealso cref="IComparer{T}"/> implementations that keep the nongeneric comparison of <see cref="Comparer{T}"/>.</summary>
	/// <typeparam name="T">Type to compare.</typeparam>
	public abstract class ComparerBaseNotNull<T> : Comparer<T>
	{
	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerBaseNotNull() { }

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

	/// <summary>Provides a base class for quick implementation of a self-typed <see cref="ComparerBaseNotNull{T}"/>.</summary>
	public abstract class ComparerBaseNotNull<T, TSelf> : ComparerBaseNotNull<T> where TSelf : ComparerBaseNotNull<T, TSelf>
	{
	#region Derived
		/// <inheritdoc/>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected ComparerBaseNotNull() { }

		/// <inheritdoc/>
		/// <summary> See <seealso cref="object.Equals(object)"/>.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object? o) => o is TSelf;
	#endregion Derived
	}
}
