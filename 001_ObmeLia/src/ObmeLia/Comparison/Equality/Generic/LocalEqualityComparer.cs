using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet.Emit;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// The parts of a <see cref="Local"/> that <see cref="LocalEqualityComparer"/> compares.
/// </summary>
[Flags]
public enum LocalComparerFlags
{
	Index = 1,
	Name = 2,
	Type = 4,
	All = Index | Name | Type,
}

/// <summary>
/// A comparer that provides implementations for <see cref="EqualityComparer{T}.Equals(T,T)"/> and <see cref="EqualityComparer{T}.GetHashCode(T)"/>.
/// </summary>
public sealed class LocalEqualityComparer : EqualityComparerBase<Local, LocalEqualityComparer>	
{
	/// <summary>
	/// Provides default instance of <see cref="LocalEqualityComparer"/> that considers all <see cref="LocalComparerFlags"/>.
	/// </summary>
	public static readonly LocalEqualityComparer Default = new(LocalComparerFlags.All);

	private readonly LocalComparerFlags flags;

	/// <summary>
	/// The <see cref="LocalComparerFlags"/> to use when comparing.
	/// </summary>
	public LocalComparerFlags Flags
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => flags;
	}

	/// <summary>
	/// Initializes a new <see cref="LocalEqualityComparer"/>.
	/// </summary>
	/// <param name="flags">The <see cref="LocalComparerFlags"/> to use when comparing.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public LocalEqualityComparer(LocalComparerFlags flags = LocalComparerFlags.Index)
	{
		this.flags = flags;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override bool Equals(Local? a, Local? b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}

		// The index is always compared whatever the flags are. Name and Type are checked only when
		// their flag is set.
		if (a is not null && b is not null && a.Index == b.Index)
		{
			if ((flags & LocalComparerFlags.Name) == 0 || NameComparerX.Equals(a.Name, b.Name))
			{
				return (flags & LocalComparerFlags.Type) == 0 || SignatureEqualityComparer.Default.Equals(a.Type, b.Type);
			}
        }

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode(Local? a)
	{
		if (a is null)
		{
			return 0;
		}

		// A component whose flag is off hashes as 0, so locals equal under these flags get equal
		// hashes.
		return HashCode.Combine(
			(flags & LocalComparerFlags.Type) == 0 ? 0 : SignatureEqualityComparer.Default.GetHashCode(a.Type),
			(flags & LocalComparerFlags.Name) == 0 ? 0 : NameComparerX.GetHashCode(a.Name),
			a.Index);
	}
}
