/*
 * Compares the culture, version and content-type parts of assembly identities under one shared set
 * of rules. A culture counts as missing when it is null, has no bytes, is empty, or reads
 * "neutral" in any letter case. GetCulture folds all of these to an empty string, and the string
 * and mixed overloads compare those folded values. The UTF8String pair reaches the same flags
 * inline without building a folded string. For versions, a Build or Revision of -1 is read as 0,
 * and a null Version equals any version whose components are all zero. VersionLTE and VersionGTE
 * are the negations of VersionGT and VersionLT.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using dnlib.DotNet;
using dnlib.DotNet.Writer;

using ObmeLia.Extensions;

using Debug = System.Diagnostics.Debug;

namespace ObmeLia.Comparison.Equality.Generic
	{
	// ReSharper disable once PartialTypeWithSinglePart
	public static partial class AssemblyComparerX
		{
		#region Culture

		[SkipLocalsInit]
		public static bool CultureEquals(UTF8String? a, UTF8String? b)
			{
			// a == null || a.data == null || a.data.Length == 0 || StringComparer.OrdinalIgnoreCase.Equals(a.String, "neutral");
			if ( a == b )
				return true;

			// These flags are reused for b; data and length are only scratch slots for the pattern
			// tests.
			bool nullOrNeutral0;
			byte[]? data;
			int length;
			if ( a is null || (data = a.Data) is null || data.Length == 0 )
				nullOrNeutral0 = true;
			else
				{
				string? string0 = a.String;
				// Only strings of length 7 reach the neutral tests. The two ReferenceEquals checks
				// catch a string that is the same instance as either literal before the
				// case-insensitive compare, so "neutral", "Neutral" and "NEUTRAL" all end up here
				// as no culture.
				if ( string0 is null || (length = string0.Length) == 0 || (length == 7 && (ReferenceEquals("neutral", string0) 
				                                                                           || ReferenceEquals("NEUTRAL", string0) 
				                                                                           || EqualsNeutralCompareChars(string0))) )
					nullOrNeutral0 = true;
				else
					nullOrNeutral0 = false;
				}

			// b == null || b.data == null || b.data.Length == 0 || StringComparer.OrdinalIgnoreCase.Equals(b.String, "neutral");
			bool nullOrNeutral1;
			if ( b is null || (data = b.Data) is null || data.Length == 0 )
				nullOrNeutral1 = true;
			else
				{
				string? string1 = b.String;
				if ( string1 is null || (length = string1.Length) == 0 || (length == 7 && (ReferenceEquals("neutral", string1) 
				                                                                           || ReferenceEquals("NEUTRAL", string1) 
				                                                                           || EqualsNeutralCompareChars(string1))) )
					nullOrNeutral1 = true;
				else
					nullOrNeutral1 = false;
				}

			// Two missing cultures match and a missing one never matches a present one. For
			// example, null vs "neutral" gives true and null vs "fr" gives false. Two present
			// cultures go through EqualsIgnoreCase.
			return (nullOrNeutral0 && nullOrNeutral1) || (!nullOrNeutral0 && !nullOrNeutral1 && a!.String.EqualsIgnoreCase(b!.String));
			}

		/// <summary>
		/// Orders cultures so that a missing or neutral one sorts before any real culture. For
		/// example, null vs "neutral" gives 0, null vs "de" gives -1 and "de" vs null gives 1. Two
		/// real cultures are ordered by CompareOrdinalIgnoreCase.
		/// </summary>
		[SkipLocalsInit]
		public static int CultureCompare(UTF8String? a, UTF8String? b)
			{
			if ( a == b )
				return 0;

			bool hasCultureA = false;
			byte[]? data;
			if ( a is not null && (data = a.Data) is not null && data.Length != 0 )
				{
				string? string0 = a.String;
				// True only for a non-empty string that is not "neutral" in any letter case. The
				// length test short-circuits, so strings of any length other than 7 skip the
				// neutral checks.
				hasCultureA = (string0 is not null) 
				              && (string0.Length != 0) 
				              && ((string0.Length != 7) || (!ReferenceEquals("neutral", string0) 
				                                            && !ReferenceEquals("NEUTRAL", string0) 
				                                            && !EqualsNeutralCompareChars(string0)));
				}

			bool hasCultureB = false;
			if ( b is not null && (data = b.Data) is not null && data.Length != 0 )
				{
				string? string1 = b.String;
				hasCultureB = (string1 is not null) 
				              && (string1.Length != 0) 
				              && ((string1.Length != 7) || (!ReferenceEquals("neutral", string1) 
				                                            && !ReferenceEquals("NEUTRAL", string1) 
				                                            && !EqualsNeutralCompareChars(string1)));
				}

			if ( !hasCultureA && !hasCultureB )
				return 0;
			else if ( hasCultureA && !hasCultureB )
				return 1;
			else if ( !hasCultureA && hasCultureB )
				return -1;

			return a!.String.CompareOrdinalIgnoreCase(b!.String);
			}

		/// <summary>
		/// Returns the culture text, or String.Empty when it is null, has no bytes, is empty or is
		/// "neutral". Callers can then compare and hash the result directly.
		/// </summary>
		[SkipLocalsInit]
		public static unsafe string GetCulture(UTF8String? a)
			{
			byte[]? data;
			if ( a is not null && (data = a.Data) is not null && data.Length != 0 )
				{
				string? culture = a.String;
				int length;
				if ( culture is not null && (length = culture.Length) != 0 && ((length != 7) || (!ReferenceEquals("neutral", culture) && !ReferenceEquals("NEUTRAL", culture) && !EqualsNeutralCompareChars(culture))) )
					return culture;
				}

			return String.Empty;
			}

		/// <summary>
		/// Same folding for plain strings: null, "" and "Neutral" all give String.Empty, while
		/// "en-US" comes back unchanged.
		/// </summary>
		[SkipLocalsInit]
		public static unsafe string GetCulture(string? a)
			{
			int length;
			if ( a is not null && (length = a.Length) != 0 && ((length != 7) || (!ReferenceEquals("neutral", a) && !ReferenceEquals("NEUTRAL", a) && !EqualsNeutralCompareChars(a))) )
				return a;
			return String.Empty;
			}

		/// <summary>
		/// This overload and the ones below fold both sides with GetCulture first, so null, "" and
		/// "neutral" all become the same empty string before comparing.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CultureEquals(string? a, string? b) => GetCulture(a).EqualsIgnoreCase(GetCulture(b));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CultureCompare(string? a, string? b) => GetCulture(a).CompareOrdinalIgnoreCase(GetCulture(b));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CultureEquals(UTF8String? a, string? b) => GetCulture(a).EqualsIgnoreCase(GetCulture(b));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CultureCompare(UTF8String? a, string? b) => GetCulture(a).CompareOrdinalIgnoreCase(GetCulture(b));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CultureEquals(string? a, UTF8String? b) => GetCulture(a).EqualsIgnoreCase(GetCulture(b));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CultureCompare(string? a, UTF8String? b) => GetCulture(a).CompareOrdinalIgnoreCase(GetCulture(b));

		/// <summary>
		/// True when a 7-character culture is "neutral" in any letter case.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal static bool EqualsNeutralCompareChars(string a) => string.Equals(a, "neutral", StringComparison.OrdinalIgnoreCase);

		#endregion

		#region Version

		/// <summary>
		/// Determines whether the specified version number is either equal to zero or a null reference.
		/// </summary>
		/// <param name="a">The version number.</param>
		/// <returns><see langword="true"/> if the specified version number is either equal to zero or a null reference;
		/// Otherwise, <see langword="false"/>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsVersionZero(Version? a) => a is null || ((a.Build + 1 | a.Revision + 1) & ~1 | a.Major | a.Minor) == 0;

		/// <summary>
		/// Orders versions by Major, Minor, Build and Revision, reading a -1 Build or Revision as
		/// 0, and returns -1, 0 or 1. A null side equals an all-zero version; otherwise the other
		/// side's first component that is not zero decides.
		/// </summary>
		[SkipLocalsInit]
		public static short VersionCompare(Version? a, Version? b)
			{
			// System.Version's == compares values, so this catches two nulls and versions whose
			// raw components are identical.
			if ( a == b )
				return 0;

			int aux0, aux1;
			if ( a is null )
				{
				aux0 = b!.Major;
				if ( aux0 == 0 )
					{
					aux0 = b.Minor;
					if ( aux0 == 0 )
						{
						aux0 = b.Build;
						// (uint)(x + 1) < 2 holds only for x of -1 or 0, so an unset Build counts
						// as zero.
						if ( ( uint )( aux0 + 1 ) < 2 )
							{
							aux0 = b.Revision;
							if ( ( uint )( aux0 + 1 ) < 2 )
								return 0;
							}
						}
					}

				if ( aux0 < 0 )
					return 1;
				return -1;
				}

			if ( b is null )
				{
				aux0 = a.Major;
				if ( aux0 == 0 )
					{
					aux0 = a.Minor;
					if ( aux0 == 0 )
						{
						aux0 = a.Build;
						if ( ( uint )( aux0+1 ) < 2 )
							{
							aux0 = a.Revision;
							if ( ( uint )( aux0+1 ) < 2 )
								return 0;
							}
						}
					}

				// Mirror of the null-a case with the signs flipped: 2.0 vs null gives 1.
				if ( aux0 < 0 )
					return -1;
				return 1;
				}

			aux0 = a.Major;
			aux1 = b.Major;
			if ( aux0 == aux1 )
				{
				aux0 = a.Minor;
				aux1 = b.Minor;
				if ( aux0 == aux1 )
					{
					aux0 = a.Build;
					if ( aux0 == -1 )
						aux0 = 0;
					aux1 = b.Build;
					if ( aux1 == -1 )
						aux1 = 0;
					if ( aux0 == aux1 )
						{
						aux0 = a.Revision;
						if ( aux0 == -1 )
							aux0 = 0;
						aux1 = b.Revision;
						if ( aux1 == -1 )
							aux1 = 0;
						if ( aux0 == aux1 )
							return 0;
						}
					}
				}

			// aux0 and aux1 hold the first pair that differs. For example, 1.2.3 vs 1.2.4 stops at
			// Build with 3 and 4 and gives -1.
			if ( aux0 < aux1 )
				return -1;
			return 1;
			}

		/// <summary>
		/// Equality under the same rules as VersionCompare returning 0: -1 reads as 0, and null
		/// equals an all-zero version.
		/// </summary>
		[SkipLocalsInit]
		public static bool VersionEquals(Version? a, Version? b)
			{
			if ( a == b )
				return true;

			// With one side null, a is pointed at the other side, which must then be all zero to
			// match.
			if ( a is null )
				a = b;
			else if ( b is not null )
				return a.Major == b.Major && a.Minor == b.Minor && ((a.Build == -1) ? 0 : a.Build) == ((b.Build == -1) ? 0 : b.Build) && 
				       ((a.Revision == -1) ? 0 : a.Revision) == ((b.Revision == -1) ? 0 : b.Revision);

			if ( (a!.Major | a.Minor) != 0 || ( uint )( a.Build+1 ) > 1 )
				return false;

			// The unsigned shift gives 0 only when Revision + 1 is 0 or 1, that is, when Revision
			// is -1 or 0.
			return ( a.Revision+1 >>> 1) == 0;
			}

		/// <summary>
		/// True when a orders after b under VersionCompare's rules. Equal versions, including null
		/// against 0.0, give false.
		/// </summary>
		[SkipLocalsInit]
		public static bool VersionGT(Version? a, Version? b)
			{
			if ( a == b )
				return false;

			int bPart, aPart;
			if ( a is null )
				{
				bPart = b!.Major;
				if ( bPart == 0 )
					{
					bPart = b.Minor;
					if ( bPart == 0 )
						{
						bPart = b.Build;
						// A Build of -1 or 0 counts as zero and moves on to Revision; any other
						// Build ends the walk.
						if ( (bPart + 1 >>> 1) == 0 )
							{
							bPart = b.Revision;
							if ( bPart == -1 )
								bPart = 0;
							}
						}
					}

				// bPart is the first component of b that is not zero, or 0 if b is all zero. A null
				// a is greater only when that component is negative.
				return bPart < 0;
				}

			if ( b is null )
				{
				aPart = a.Major;
				if ( aPart == 0 )
					{
					aPart = a.Minor;
					if ( aPart == 0 )
						{
						aPart = a.Build;
						if ( (aPart + 1 >>> 1) == 0 )
							{
							aPart = a.Revision;
							if ( aPart == -1 )
								aPart = 0;
							}
						}
					}

				return aPart > 0;
				}

			// Major and Minor are compared raw; only Build and Revision get the -1 to 0 mapping.
			if ( a.Major != b.Major )
				return a.Major > b.Major;
			if ( a.Minor != b.Minor )
				return a.Minor > b.Minor;

			aPart = a.Build;
			bPart = b.Build;
			if ( aPart == -1 )
				aPart = 0;
			if ( bPart == -1 )
				bPart = 0;
			if ( aPart != bPart )
				return aPart > bPart;

			aPart = a.Revision;
			bPart = b.Revision;
			if ( aPart == -1 )
				aPart = 0;
			if ( bPart == -1 )
				bPart = 0;
			return aPart > bPart;
			}

		/// <summary>
		/// Negation of VersionGT, so it is true whenever VersionCompare would give -1 or 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool VersionLTE(Version? a, Version? b) => !VersionGT(a, b);

		/// <summary>
		/// Mirror of VersionGT with every comparison reversed. A null a is less than b only when
		/// b's first nonzero component is positive, so null &lt; 0.1 is true.
		/// </summary>
		[SkipLocalsInit]
		public static bool VersionLT(Version? a, Version? b)
			{
			if ( a == b )
				return false;

			int bPart, aPart;
			if ( a is null )
				{
				bPart = b!.Major;
				if ( bPart == 0 )
					{
					bPart = b.Minor;
					if ( bPart == 0 )
						{
						bPart = b.Build;
						if ( (bPart + 1 >>> 1) == 0 )
							{
							bPart = b.Revision;
							if ( bPart == -1 )
								bPart = 0;
							}
						}
					}

				return bPart > 0;
				}

			if ( b is null )
				{
				aPart = a.Major;
				if ( aPart == 0 )
					{
					aPart = a.Minor;
					if ( aPart == 0 )
						{
						aPart = a.Build;
						if ( (aPart + 1 >>> 1) == 0 )
							{
							aPart = a.Revision;
							if ( aPart == -1 )
								aPart = 0;
							}
						}
					}

				return aPart < 0;
				}

			if ( a.Major != b.Major )
				return a.Major < b.Major;
			if ( a.Minor != b.Minor )
				return a.Minor < b.Minor;

			aPart = a.Build;
			bPart = b.Build;
			if ( aPart == -1 )
				aPart = 0;
			if ( bPart == -1 )
				bPart = 0;
			if ( aPart != bPart )
				return aPart < bPart;

			// Major, minor and build versions are the same, so the revisions decide.
			aPart = a.Revision;
			bPart = b.Revision;
			if ( aPart == -1 )
				aPart = 0;
			if ( bPart == -1 )
				bPart = 0;
			return aPart < bPart;
			}

		/// <summary>
		/// Negation of VersionLT, so it is true whenever VersionCompare would give 0 or 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool VersionGTE(Version? a, Version? b) => !VersionLT(a, b);

		#endregion

		#region Content Type

		/// <summary>
		/// Orders the two whole attribute values as unsigned integers and returns -1, 0 or 1.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ContentTypeCompare(AssemblyAttributes a, AssemblyAttributes b) => (a == b) ? 0 : ((uint)a < (uint)b) ? -1 : 1;

		#endregion
		}
	}
