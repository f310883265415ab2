/*
 * Compares and hashes type references of the three dnlib kinds by dispatching on the kind tag to
 * the comparer for that kind. Entries of different kinds are never equal. Both methods dispatch
 * the same way, so equal values get their hash from the same comparer.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// A comparer that provides implementations for <see cref="EqualityComparer{T}.Equals(T,T)"/> and <see cref="EqualityComparer{T}.GetHashCode(T)"/>.
/// </summary>
public sealed class ITypeDefOrRefEqualityComparer : EqualityComparerBase<ITypeDefOrRef, ITypeDefOrRefEqualityComparer>
{
	/// <summary>
	/// Provides default instance of <see cref="ITypeDefOrRefEqualityComparer"/>.
	/// </summary>
	public static readonly ITypeDefOrRefEqualityComparer Default = new();

	/// <summary>
	/// Private, so instances are created only inside the class, as Default.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private ITypeDefOrRefEqualityComparer()
	{
	}

	[SkipLocalsInit]
	public override bool Equals(ITypeDefOrRef? a, ITypeDefOrRef? b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}

		// Differing tags fall through to false without any kind-specific comparison.
		if (a is not null && b is not null && a.TypeDefOrRefTag == b.TypeDefOrRefTag)
		{
			switch (a.TypeDefOrRefTag)
			{
				case TypeDefOrRefTag.TypeDef:
					return TypeDefEqualityComparer.Default.Equals((TypeDef)a, (TypeDef)b);
				case TypeDefOrRefTag.TypeRef:
					return TypeRefEqualityComparer.Default.Equals((TypeRef)a, (TypeRef)b);
				case TypeDefOrRefTag.TypeSpec:
					return SignatureEqualityComparer.Default.Equals((TypeSpec)a, (TypeSpec)b);
				default:
					// A tag outside the TypeDef to TypeSpec range raises an exception instead of
					// counting as unequal.
					throw Error.ArgumentOutOfRangeException_Range(nameof(a.TypeDefOrRefTag), minInclusive: (int)TypeDefOrRefTag.TypeDef, maxInclusive: (int)TypeDefOrRefTag.TypeSpec, actualValue: (int)a.TypeDefOrRefTag);
			}
		}

		return false;
	}

	[SkipLocalsInit]
	public override int GetHashCode(ITypeDefOrRef? a)
	{
		if (a is null)
		{
			return 0;
		}

		switch (a.TypeDefOrRefTag)
		{
			case TypeDefOrRefTag.TypeDef:
				return TypeDefEqualityComparer.Default.GetHashCode((TypeDef)a);
			case TypeDefOrRefTag.TypeRef:
				return TypeRefEqualityComparer.Default.GetHashCode((TypeRef)a);
			case TypeDefOrRefTag.TypeSpec:
				return SignatureEqualityComparer.Default.GetHashCode((TypeSpec)a);
			default:
				// Same range check as in Equals, so an unknown kind fails in hashing as well.
				throw Error.ArgumentOutOfRangeException_Range(nameof(a.TypeDefOrRefTag), minInclusive: (int)TypeDefOrRefTag.TypeDef, maxInclusive: (int)TypeDefOrRefTag.TypeSpec, actualValue: (int)a.TypeDefOrRefTag);
		}
	}
}
