/*
 * Equality and hash helpers for objects, dnlib opcodes, float, double and decimal values, and
 * custom-attribute named arguments. For float and double, the Bits methods work on raw IEEE 754
 * bit patterns. The Op methods treat +0 and -0 as equal and any NaN as equal to any other NaN,
 * with hash codes that follow the same rules. CANamedArgumentEquals checks kind, name and type,
 * then hands the value to CAArgumentEquals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using dnlib.DotNet;
using dnlib.DotNet.Emit;

namespace ObmeLia.Comparison.Equality.Generic;

internal static partial class EqualityX
{
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals(this object? a, object? b)
	{
		return Equals2(a, b);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals2(this object? a, object? b)
	{
        // Reference-equal inputs, including two nulls, are equal; if exactly one is null the
        // method falls through to false, otherwise the first argument's own Equals decides.
        if (!ReferenceEquals(a, b))
        {
            if (a != null && b != null)
            {
                return a.Equals(b);
            }
        }
		else
		{
			return true;
		}

		return false;
    }

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals2(this OpCode? a, OpCode? b)
	{
		if (!ReferenceEquals(a, b))
		{
			if (a is not null && b is not null)
			{
				// Distinct opcode instances count as equal when their Code values match.
				return a.Code == b.Code;
			}
		}
		else
		{
			return true;
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool BitsEqual(float a, float b)
	{
		return new UInt32OrSingle(a).Equals(new UInt32OrSingle(b));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int BitsGetHashCode(float a)
	{
		return (int)new UInt32OrSingle(a).AsUInt32;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool OpEquals(float a, float b)
	{
		var aUint = new UInt32OrSingle(a).AsUInt32;
		var bUint = new UInt32OrSingle(b).AsUInt32;

		// Shifting left by one drops the sign bit, so the second test holds only when both values
		// are zero of either sign, e.g. 0x80000000 (-0) against 0 (+0).
		if (aUint == bUint ||
			(aUint | bUint) << 1 == 0)
		{
			return true;
		}

		// With the sign dropped, a value above 0xFF000000 has an all-ones exponent and a nonzero
		// fraction, which IEEE 754 defines as NaN, so NaNs with different payloads are equal here.
		if (aUint << 1 > 0xFFu << 24 && bUint << 1 > 0xFFu << 24)
		{
			return true;
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int OpGetHashCode(float a)
	{
		var u = new UInt32OrSingle(a).AsUInt32;

		// Both zeros hash to 0 and all NaNs to one fixed value, so values equal under OpEquals
		// share a hash; other values hash to their bits, e.g. 1.0f gives 0x3F800000.
		if (u << 1 == 0)
		{
			return 0;
        }
		
		if (u << 1 <= 0xFFu << 24)
		{
			return (int)u;
		}

		return unchecked((int)0xFFC00000u);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool BitsEqual(double a, double b)
	{
		return new UInt64OrDouble(a).Equals(new UInt64OrDouble(b));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int BitsGetHashCode(double a)
	{
		var ad = new UInt64OrDouble(a).AsUInt64;
		// Folds the upper 32 bits onto the lower, e.g. 1.0 (0x3FF0000000000000) hashes to
		// 0x3FF00000.
		ulong xor = (ad >> 32) ^ ad;
		return (int)xor;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool OpEquals(double a, double b)
	{
		var aBits = new UInt64OrDouble(a).AsUInt64;
		var bBits = new UInt64OrDouble(b).AsUInt64;

		if (aBits == bBits ||
			(aBits | bBits) << 1 == 0)
		{
			return true;
		}

		// Same NaN test as for float, with the double exponent mask shifted left by one.
		if (aBits << 1 > 0xFFE0000000000000 && bBits << 1 > 0xFFE0000000000000)
		{
			return true;
		}

		return false;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int OpGetHashCode(double a)
	{
		var u = new UInt64OrDouble(a).AsUInt64;

		if (u << 1 == 0)
		{
			return 0;
		}

		if (u << 1 <= 0xFFE0000000000000)
		{
			ulong xor = (u >> 32) ^ u;
			return (int)xor;
		}
			
		return unchecked((int)0xBFF80000u);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool BitsEqual(decimal a, decimal b)
	{
		var ar = new DecimalBits(a);
		var br = new DecimalBits(b);

		return ar.part2 == br.part2 && ar.part1 == br.part1;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[SkipLocalsInit]
	public static int BitsGetHashCode(decimal a)
	{
		var ad = new DecimalBits(a);
		var pt = ad.part2;

		var xor = (pt >> 32) ^ pt;

		return (int)(ad.part0 ^ xor ^ ad.part3);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool OpEquals(decimal a, decimal b)
	{
		// decimal.Equals compares numeric value, so 1.0m and 1.00m are equal despite their
		// different scales.
		return a.Equals(b);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static int OpGetHashCode(decimal a)
	{
		return a.GetHashCode();
	}

	[SkipLocalsInit]
	public static unsafe bool CANamedArgumentEquals(void* reader, CANamedArgument? cA, CANamedArgument? cB, ModuleDef? src, ModuleDef? dst)
	{
		const SigComparerOptions options = SigComparerOptions.CompareAssemblyPublicKeyToken
			| SigComparerOptions.TypeRefCanReferenceGlobalType
			| SigComparerOptions.IgnoreModifiers;

		if (ReferenceEquals(cA, cB))
		{
			return true;
		}

		if (cA is not null && cB is not null)
		{
			// A field argument never matches a property argument.
			if (cA.IsField == cB.IsField)
			{
				var nameA = cA.Name;
				var nameB = cB.Name;
				if (!ReferenceEquals(nameA, nameB))
				{
					// A null name and an empty name count as the same; only when both names are
					// non-empty does NameComparerX decide.
					bool nE = UTF8String.IsNullOrEmpty(nameA);
					if (UTF8String.IsNullOrEmpty(nameB) != nE ||
						!nE && !NameComparerX.Equals(nameA, nameB))
					{
						return false;
					}
				}

				var typeA = cA.Type;
				var typeB = cB.Type;

				// The type is first compared in the source module's context; only if that fails
				// and a destination module is given is it retried in the destination's.
				var comparer = new SigComparer(options, src);

				if (!comparer.Equals(typeA, typeB))
				{
					if (dst is null)
					{
						return false;
					}

					comparer = new SigComparer(options, dst);

					if (!comparer.Equals(typeA, typeB))
					{
						return false;
					}
				}
				return CAArgumentEquals(reader, cA.Argument, cB.Argument, src, dst);
			}
		}

		return false;
	}

	/// <summary>
	/// Compares two attribute arguments: the type as in CANamedArgumentEquals (in src's context,
	/// then in dst's), then the value; arrays and boxed arguments element by element, types as
	/// signatures, strings by text.
	/// </summary>
	[SkipLocalsInit]
	public static unsafe bool CAArgumentEquals(void* reader, CAArgument a, CAArgument b, ModuleDef? src, ModuleDef? dst)
	{
		const SigComparerOptions options = SigComparerOptions.CompareAssemblyPublicKeyToken
			| SigComparerOptions.TypeRefCanReferenceGlobalType
			| SigComparerOptions.IgnoreModifiers;

		if (!TypeEquals(a.Type, b.Type))
		{
			return false;
		}

		object? va = a.Value, vb = b.Value;
		switch (va)
		{
			case null:
				return vb is null;
			case TypeSig ta:
				return vb is TypeSig tb && TypeEquals(ta, tb);
			case CAArgument ca:
				return vb is CAArgument cb && CAArgumentEquals(reader, ca, cb, src, dst);
			case IList<CAArgument> la:
				if (vb is not IList<CAArgument> lb || la.Count != lb.Count)
				{
					return false;
				}
				for (int i = 0; i < la.Count; i++)
				{
					if (!CAArgumentEquals(reader, la[i], lb[i], src, dst))
					{
						return false;
					}
				}
				return true;
			case UTF8String or string:
				// UTF8String and string values are compared ordinally through ToString, so a
				// UTF8String and a string with the same characters match.
				return vb is UTF8String or string && string.Equals(va.ToString(), vb.ToString());
			default:
				// Remaining values, such as boxed primitives, use their own Equals, so a boxed int
				// 1 does not equal a boxed long 1.
				return va.Equals(vb);
		}

		bool TypeEquals(TypeSig x, TypeSig y)
			=> new SigComparer(options, src).Equals(x, y) || (dst is not null && new SigComparer(options, dst).Equals(x, y));
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[SkipLocalsInit]
	public static int CANamedArgumentGetHashCode(CANamedArgument? a, ModuleDef? source = null)
	{
		const SigComparerOptions options = SigComparerOptions.DontCompareTypeScope
			| SigComparerOptions.TypeRefCanReferenceGlobalType
			| SigComparerOptions.IgnoreModifiers
			| SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes;

		if (a is null)
		{
			return 0;
		}

		// Type hash, name hash and the IsField bit are mixed by multiply-xor steps; the type hash
		// ignores type scope and array bounds, so arguments differing only there share a hash.
		SigComparer comparer = new SigComparer(options, source);

		var typeHashCode = comparer.GetHashCode(a.Type);

		unchecked
		{
			return ((typeHashCode * 0x60000005) ^ NameComparerX.GetHashCode(NameComparer.ToComparableValue(a.Name))) * 0x60000005 ^ (a.IsField ? 1 : 0);
		}
	}
}
