/*
 * Decides equality of exported type entries by name, namespace and the kind of implementation they
 * point to, then compares the implementations themselves according to that kind. A chain of
 * exported types is followed recursively, with a reference-based set that stops cycles. Hashing
 * covers only the name, namespace and kind, which equal entries share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Collections.Hashing;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// A comparer that provides implementations for <see cref="EqualityComparer{T}.Equals(T,T)"/> and <see cref="EqualityComparer{T}.GetHashCode(T)"/>.
/// </summary>
public sealed class ExportedTypeEqualityComparer : EqualityComparerBase<ExportedType, ExportedTypeEqualityComparer>
{
	/// <summary>
	/// Provides default instance of <see cref="ExportedTypeEqualityComparer"/>.
	/// </summary>
	public static new readonly ExportedTypeEqualityComparer Default = new();

	/// <summary>
	/// Private, so instances are created only inside the class, as Default.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private ExportedTypeEqualityComparer()
	{
	}

	[SkipLocalsInit]
	public override bool Equals(ExportedType? a, ExportedType? b)
	{
		HashSet<ExportedType>? recursionTracker = null;
		return _Equals(a, b, ref recursionTracker);
	}

	[SkipLocalsInit]
	private bool _Equals(ExportedType? a, ExportedType? b, ref HashSet<ExportedType>? recursionTracker)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}

		if (a is not null && b is not null &&
			NameComparerX.Equals(a.TypeName, b.TypeName) &&
			NameComparerX.Equals(a.TypeNamespace, b.TypeNamespace) &&
			a.Implementation?.ImplementationTag == b.Implementation?.ImplementationTag)
		{
			// When both implementations are missing, no case matches and the result is false
			// unless the two entries are the same reference.
			switch (a.Implementation?.ImplementationTag)
			{
				case ImplementationTag.File:
                    return SignatureEqualityComparer.IlReaderComparer.Equals((FileDef)a.Implementation, (FileDef)b.Implementation);
                case ImplementationTag.AssemblyRef:
					return AssemblyComparerX.EqualsAll((AssemblyRef)a.Implementation, (AssemblyRef)b.Implementation, false);
                case ImplementationTag.ExportedType:
					{
                        recursionTracker ??= new HashSet<ExportedType>(ReferenceEqualityComparer.Default);
                        // The non-short-circuit | adds both entries every time; recursion
                        // continues while at least one is new, and once both have been seen the
                        // chain counts as cyclic and yields false.
                        if ((recursionTracker.Add(a) | recursionTracker.Add(b)))
						{
							return _Equals((ExportedType)a.Implementation, (ExportedType)b.Implementation, ref recursionTracker);
						}
					}
					break;
            }
        }

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public override int GetHashCode(ExportedType? a)
	{
		if (a is null)
		{
			return 0;
		}

		// A null implementation contributes 0, and each tag contributes its value plus one.
		return HashCode.Combine(
			StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.TypeName)),
			StringHash.ComputeHash(8, NameComparer.ToComparableValue(a.TypeNamespace)),
			(a.Implementation?.ImplementationTag ?? -1) + 1);
	}
}
