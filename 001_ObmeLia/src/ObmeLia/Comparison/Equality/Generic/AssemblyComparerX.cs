/*
 * Compares, tests equality of and hashes assembly identities by name, version, public key token,
 * culture and content type. Names go through NameComparerX; the other parts use
 * AssemblyComparerX's culture, version and content-type helpers. Comparisons take the parts in the
 * order name, version, token, culture, content type, skip any part a method or its flags leave
 * out, return the first nonzero result and sort null first. Equality and hash methods choose parts
 * by a bool, a SigComparerOptions value or AssemblyNameComparerFlags. Unless mscorlibIsNotSpecial
 * or the MscorlibIsNotSpecial option is set, two assemblies that both report IsCorLib2 are equal
 * without further checks, and a corlib assembly hashes by the name "mscorlib" alone. Each hash
 * folds its parts as hash * 1610612741 ^ part.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using dnlib.DotNet;

using ObmeLia.ILSupport.Extensions;

namespace ObmeLia.Comparison.Equality.Generic
	{
	using Unsafe = ObmeLia.Memory.Unsafe;

	// ReSharper disable once PartialTypeWithSinglePart
	[SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global")]
	public static partial class AssemblyComparerX
		{
		/// <summary>
		/// SigComparerOptions preset that turns on public key token, version and locale comparison
		/// and leaves MscorlibIsNotSpecial off. The Equals and GetHashCode overloads taking options
		/// default to 0, not to this value.
		/// </summary>
		public const SigComparerOptions DefaultSigComparerOptions =
			SigComparerOptions.CompareMethodFieldDeclaringType |
			SigComparerOptions.ComparePropertyDeclaringType |
			SigComparerOptions.CompareEventDeclaringType |
			SigComparerOptions.CompareAssemblyPublicKeyToken |
			SigComparerOptions.CompareAssemblyVersion |
			SigComparerOptions.CompareAssemblyLocale |
			SigComparerOptions.TypeRefCanReferenceGlobalType |
			SigComparerOptions.DontCompareReturnType |
			SigComparerOptions.PrivateScopeFieldIsComparable |
			SigComparerOptions.PrivateScopeMethodIsComparable |
			SigComparerOptions.IgnoreModifiers;

		/// <summary>
		/// Default for the flag-based Compare, Equals and GetHashCode: name, token, version and
		/// culture, leaving ContentType out.
		/// </summary>
		public const AssemblyNameComparerFlags DefaultComparerFlags =
			AssemblyNameComparerFlags.Name |
			AssemblyNameComparerFlags.PublicKeyToken |
			AssemblyNameComparerFlags.Version |
			AssemblyNameComparerFlags.Culture;

		/// <summary>
		/// A PublicKeyToken built with no arguments, shared by every caller through this single
		/// readonly field.
		/// </summary>
		public static readonly PublicKeyBase DefaultPublicKey = new PublicKeyToken();

		/// <summary>
		/// The empty string is the form GetCulture returns for a missing or neutral culture.
		/// </summary>
		public static string DefaultCulture
			{
			[MethodImpl(MethodImplOptions.AggressiveInlining)] get => string.Empty;
			}

		/// <summary>
		/// UTF8String counterpart of DefaultCulture.
		/// </summary>
		public static UTF8String DefaultCulture2
			{
			[MethodImpl(MethodImplOptions.AggressiveInlining)] get => UTF8String.Empty;
			}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasName(string name) => !Unsafe.IsNullOrEmpty(name);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasName(UTF8String name) => !UTF8String.IsNullOrEmpty(name);

		/// <summary>
		/// Only tests for null, so version 0.0 still counts as present.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasVersion(Version version) => version is not null;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasPublicKey(PublicKeyBase pubKey) => !PublicKeyBase.IsNullOrEmpty2(pubKey);

		/// <summary>
		/// Only tests for null or empty, so "neutral" counts as a culture here even though the
		/// culture comparisons treat it as none.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasCulture(string? culture) => !Unsafe.IsNullOrEmpty(culture);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasCulture(UTF8String culture) => !UTF8String.IsNullOrEmpty(culture);

		/// <summary>
		/// Nonzero when any bit under ContentType_Mask is set.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool HasContentType(AssemblyAttributes attributes) => (attributes & AssemblyAttributes.ContentType_Mask) != 0;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameGetHashCode(string? a) => NameComparerX.GetHashCodeIgnoreCase(a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameGetHashCode(UTF8String a) => NameComparerX.GetHashCodeIgnoreCase(a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(string? a, string? b) => NameComparerX.EqualsIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(UTF8String a, UTF8String b) => NameComparerX.EqualsIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(UTF8String a, string? b) => NameComparerX.EqualsIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool NameEquals(string? a, UTF8String b) => NameComparerX.EqualsIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(string? a, string? b) => NameComparerX.CompareIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(UTF8String a, UTF8String b) => NameComparerX.CompareIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(UTF8String a, string? b) => NameComparerX.CompareIgnoreCase(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int NameCompare(string? a, UTF8String b) => NameComparerX.CompareIgnoreCase(a, b);

		/// <summary>
		/// XOR leaves set only the bits that differ, and the mask keeps just the content-type ones,
		/// so other attribute bits never affect the result.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool ContentTypeEquals(AssemblyAttributes a, AssemblyAttributes b) => ((a ^ b) & AssemblyAttributes.ContentType_Mask) == 0;

		/// <summary>
		/// Hashes the same masked bits that ContentTypeEquals compares, so equal content types hash
		/// alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ContentTypeGetHashCode(AssemblyAttributes a) => ( int )( a & AssemblyAttributes.ContentType_Mask );

		/// <summary>
		/// A null or empty key hashes to 0; any other key uses dnlib's token hash.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int TokenGetHashCode(PublicKeyBase? a) => PublicKeyBase.IsNullOrEmpty2(a) ? 0 : PublicKeyBase.GetHashCodeToken(a);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TokenEquals(PublicKeyBase? a, PublicKeyBase? b) => PublicKeyBase.TokenEquals(a, b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int TokenCompare(PublicKeyBase? a, PublicKeyBase? b) => PublicKeyBase.TokenCompareTo(a, b);

		/// <summary>
		/// Hashes the culture as CultureEquals sees it, so null, empty and "neutral" hash alike.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CultureGetHashCode(string? a) => NameComparerX.GetHashCodeIgnoreCase(GetCulture(a));

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CultureGetHashCode(UTF8String a) => NameComparerX.GetHashCodeIgnoreCase(GetCulture(a));

		[SkipLocalsInit]
		public static int VersionGetHashCode(Version? a)
			{
			// Multiplying by 1610612741 overflows for most inputs; unchecked keeps that from
			// throwing in a checked build.
			unchecked
				{
				if ( a is null )
					return 0;

				var hash = 0;
				var num = a.Major;
				int hashcMajor = ((num != -1) ? num : 0);
				// The first step is 0 * 1610612741 ^ Major, which is just Major. For 1.2 that
				// gives 1, and the Minor step then gives 1610612741 ^ 2 = 1610612743.
				hash = (hash*1610612741) ^ hashcMajor;

				num = a.Minor;
				int hashcMinor = ((num != -1) ? num : 0);
				hash = (hash*1610612741) ^ hashcMinor;

				num = a.Build;
				int hashcBuild = ((num != -1) ? num : 0);
				hash = (hash*1610612741) ^ hashcBuild;

				num = a.Revision;
				int hashcRevision = ((num != -1) ? num : 0);

				return (hash*1610612741) ^ hashcRevision;
				}
			}

		/// <summary>
		/// Orders by name, version, token, culture, then content type. Each nested branch returns
		/// the first nonzero result, so 0 is reached only when all five parts match.
		/// </summary>
		[SkipLocalsInit]
		public static int CompareAll(IAssembly? a, IAssembly? b)
			{
			if ( a == b )
				return 0;
			// A null assembly sorts before any non-null one.
			if ( a is null )
				return -1;
			if ( b is null )
				return 1;

			int result = NameCompare(a.Name, b.Name);
			if ( result == 0 )
				{
				result = VersionCompare(a.Version, b.Version);
				if ( result == 0 )
					{
					result = TokenCompare(a.PublicKeyOrToken, b.PublicKeyOrToken);
					if ( result == 0 )
						{
						result = CultureCompare(a.Culture, b.Culture);
						if ( result == 0 )
							{
							// The content types are compared as unsigned values, giving 1 or -1
							// when they differ.
							result = ( int )a.ContentType;
							uint x = ( uint )( int )b.ContentType;
							if ( result != x )
								if ( ( uint )result > x )
									return 1;
								else
									return -1;
							}
						else
							return result;
						}
					else
						return result;
					}
				else
					return result;
				}
			else
				return result;

			return 0;
			}

		/// <summary>
		/// Checks name, version, culture, token and content-type bits in turn and stops at the
		/// first mismatch.
		/// </summary>
		[SkipLocalsInit]
		public static bool EqualsAll(IAssembly? a, IAssembly? b, bool mscorlibIsNotSpecial = false)
			{
			if ( a == b )
				return true;
			if ( a is null || b is null )
				return false;

			// When both sides are corlib, every check is skipped and the result is true unless
			// mscorlibIsNotSpecial is set. A single corlib side is compared normally.
			if ( mscorlibIsNotSpecial == true || !a.IsCorLib2() || !b.IsCorLib2() )
				{
				// Each part is read through a cast to AssemblyRef, to AssemblyNameInfo, or
				// otherwise to AssemblyDef. An argument of any other IAssembly type therefore
				// throws InvalidCastException at the AssemblyDef cast.
				var isRef0   = a is AssemblyRef;
				var isInfo0  = a is AssemblyNameInfo;
				var nameRef0 = ( isRef0 ) ? ((AssemblyRef)a).Name : ( isInfo0 ) ? ((AssemblyNameInfo)a).Name : ((AssemblyDef)a).Name;

				var isRef1   = b is AssemblyRef;
				var isInfo1  = b is AssemblyNameInfo;
				var nameRef1 = ( isRef1 ) ? ((AssemblyRef)b).Name : ( isInfo1 ) ? ((AssemblyNameInfo)b).Name : ((AssemblyDef)b).Name;

				if ( !NameEquals(nameRef0, nameRef1) )
					return false;

				var verRef0 = ( isRef0 ) ? ((AssemblyRef)a).Version : ( isInfo0 ) ? ((AssemblyNameInfo)a).Version : ((AssemblyDef)a).Version;
				var verRef1 = ( isRef1 ) ? ((AssemblyRef)b).Version : ( isInfo1 ) ? ((AssemblyNameInfo)b).Version : ((AssemblyDef)b).Version;
				if ( !VersionEquals(verRef0, verRef1) )
					return false;

				var cultureRef0 = ( isRef0 ) ? ((AssemblyRef)a).Culture : ( isInfo0 ) ? ((AssemblyNameInfo)a).Culture : ((AssemblyDef)a).Culture;
				var cultureRef1 = ( isRef1 ) ? ((AssemblyRef)b).Culture : ( isInfo1 ) ? ((AssemblyNameInfo)b).Culture : ((AssemblyDef)b).Culture;
				if ( !CultureEquals(cultureRef0, cultureRef1) )
					return false;

				var keyOrTokenRef0 = ( isRef0 ) ? ((AssemblyRef)a).PublicKeyOrToken : ( isInfo0 ) ? ((AssemblyNameInfo)a).PublicKeyOrToken : ((AssemblyDef)a).PublicKeyOrToken;
				var keyOrTokenRef1 = ( isRef1 ) ? ((AssemblyRef)b).PublicKeyOrToken : ( isInfo1 ) ? ((AssemblyNameInfo)b).PublicKeyOrToken : ((AssemblyDef)b).PublicKeyOrToken;
				if ( !TokenEquals(keyOrTokenRef0, keyOrTokenRef1) )
					return false;

				var attrsRef0 = ( isRef0 ) ? ((AssemblyRef)a).Attributes : ( isInfo0 ) ? ((AssemblyNameInfo)a).Attributes : ((AssemblyDef)a).Attributes;
				var attrsRef1 = ( isRef1 ) ? ((AssemblyRef)b).Attributes : ( isInfo1 ) ? ((AssemblyNameInfo)b).Attributes : ((AssemblyDef)b).Attributes;
				// Only the content-type bits take part, as in ContentTypeEquals.
				return ((attrsRef0 ^ attrsRef1) & AssemblyAttributes.ContentType_Mask) == 0;
				}

			return true;
			}

		/// <summary>
		/// Same order as CompareAll but stops after culture. result keeps the first nonzero value
		/// because each later step runs only while it is 0.
		/// </summary>
		[SkipLocalsInit]
		public static int CompareIgnoreContentType(IAssembly? a, IAssembly? b)
			{
			if ( a == b )
				return 0;
			if ( a is null )
				return -1;
			if ( b is null )
				return 1;

			int result = NameCompare(a.Name, b.Name);
			if ( result == 0 )
				{
				result = VersionCompare(a.Version, b.Version);
				if ( result == 0 )
					{
					result = TokenCompare(a.PublicKeyOrToken, b.PublicKeyOrToken);
					if ( result == 0 )
						result = CultureCompare(a.Culture, b.Culture);
					}
				}

			return result;
			}

		public static bool EqualsIgnoreContentType(IAssembly? a, IAssembly? b, bool mscorlibIsNotSpecial = false)
			{
			if ( a == b )
				return true;
			if ( a is null || b is null )
				return false;

			// Returns false only when the corlib shortcut does not apply and any of name, version,
			// token or culture differs. Content type is never looked at.
			if ( (mscorlibIsNotSpecial == true || !a.IsCorLib2() || !b.IsCorLib2()) &&
				 (!NameEquals(a.Name, b.Name) || !VersionEquals(a.Version, b.Version) ||
				  !TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) || !CultureEquals(a.Culture, b.Culture)) )
				return false;
			return true;
			}

		/// <summary>
		/// Compares name first, then token; version, culture and content type are ignored, and
		/// there is no corlib shortcut.
		/// </summary>
		[SkipLocalsInit]
		public static int CompareNameAndPublicKeyTokenOnly(IAssembly? a, IAssembly? b)
			{
			if ( a == b )
				return 0;
			if ( a is null )
				return -1;
			if ( b is null )
				return 1;

			int result = NameCompare(a.Name, b.Name);
			if ( result != 0 )
				return result;
			return TokenCompare(a.PublicKeyOrToken, b.PublicKeyOrToken);
			}

		/// <summary>
		/// True for the same instance or two nulls, and false when only one side is null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool EqualsNameAndPublicKeyTokenOnly(IAssembly? a, IAssembly? b) => a == b || (a is not null && b is not null && NameEquals(a.Name, b.Name) && TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken));

		/// <summary>
		/// Runs only the parts whose flag is set, always in the fixed order name, version, token,
		/// culture, content type. With no flags set, every non-null pair gives 0.
		/// </summary>
		[SkipLocalsInit]
		public static int Compare(IAssembly? a, IAssembly? b, AssemblyNameComparerFlags flags = DefaultComparerFlags)
			{
			if ( a == b )
				return 0;
			if ( a is null )
				return -1;
			if ( b is null )
				return 1;

			int result;
			if ( (flags & AssemblyNameComparerFlags.Name) != 0 )
				{
				result = NameCompare(a.Name, b.Name);
				if ( result != 0 )
					return result;
				}

			if ( (flags & AssemblyNameComparerFlags.Version) != 0 )
				{
				result = VersionCompare(a.Version, b.Version);
				if ( result != 0 )
					return result;
				}

			if ( (flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 )
				{
				result = TokenCompare(a.PublicKeyOrToken, b.PublicKeyOrToken);
				if ( result != 0 )
					return result;
				}

			if ( (flags & AssemblyNameComparerFlags.Culture) != 0 )
				{
				result = CultureCompare(a.Culture, b.Culture);
				if ( result != 0 )
					return result;
				}

			// ContentType is off in DefaultComparerFlags, so a call with the default flags never
			// reaches this check.
			if ( (flags & AssemblyNameComparerFlags.ContentType) != 0 )
				{
				result = ( int )a.ContentType;
				uint x = ( uint )( int )b.ContentType;
				if ( result != x )
					if ( ( uint )result > x )
						return 1;
					else
						return -1;
				}

			return 0;
			}

		/// <summary>
		/// Compares names only. Two corlib assemblies are equal whatever their names unless
		/// mscorlibIsNotSpecial is set.
		/// </summary>
		public static bool Equals(IAssembly? a, IAssembly? b, bool mscorlibIsNotSpecial = false)
			{
			if ( a == b )
				return true;
			if ( a is null || b is null )
				return false;

			if ( mscorlibIsNotSpecial == true || !a.IsCorLib2() || !b.IsCorLib2() )
				if ( !NameEquals(a.Name, b.Name) )
					return false;
			return true;
			}

		public static int GetHashCode(IAssembly? a, bool mscorlibIsNotSpecial = false)
			{
			if ( a is null )
				return 0;

			// A corlib assembly hashes as the name "mscorlib", so any two corlib assemblies, which
			// Equals treats as equal, share a hash.
			if ( mscorlibIsNotSpecial == true || !a.IsCorLib2() )
				return NameGetHashCode(a.Name);
			return NameGetHashCode("mscorlib");
			}

		/// <summary>
		/// With the default options of 0, only the name is compared. The token, version and locale
		/// options add those checks, with locale last and its result returned directly.
		/// </summary>
		[SuppressMessage("ReSharper", "ConvertIfStatementToReturnStatement")]
		public static bool Equals(IAssembly? a, IAssembly? b, SigComparerOptions options = default)
			{
			if ( a == b )
				return true;
			if ( a is null || b is null )
				return false;

			if ( (options & SigComparerOptions.MscorlibIsNotSpecial) != 0 || !a.IsCorLib2() || !b.IsCorLib2() )
				{
				if ( !NameEquals(a.Name, b.Name) )
					return false;
				if ( (options & SigComparerOptions.CompareAssemblyPublicKeyToken) != 0 && !TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) )
					return false;
				if ( (options & SigComparerOptions.CompareAssemblyVersion) != 0 && !VersionEquals(a.Version, b.Version) )
					return false;
				if ( (options & SigComparerOptions.CompareAssemblyLocale) != 0 )
					return CultureEquals(a.Culture, b.Culture);
				}

			return true;
			}

		public static int GetHashCode(IAssembly? a, SigComparerOptions options = default)
			{
			if ( a is null )
				return 0;

			// Corlib assemblies return the "mscorlib" hash at once, since Equals reports them
			// equal without comparing token, version or culture.
			int hash = ((options & SigComparerOptions.MscorlibIsNotSpecial) == 0 && a.IsCorLib2()) ? NameGetHashCode("mscorlib") : NameGetHashCode(a.Name);
			if ( (options & SigComparerOptions.MscorlibIsNotSpecial) == 0 && a.IsCorLib2() )
				return hash;
			// Each enabled part is folded in with the same multiplier as VersionGetHashCode, so
			// only parts that Equals checks affect the hash.
			if ( (options & SigComparerOptions.CompareAssemblyPublicKeyToken) != 0 )
				hash = (hash*1610612741) ^ TokenGetHashCode(a.PublicKeyOrToken);
			if ( (options & SigComparerOptions.CompareAssemblyVersion) != 0 )
				hash = (hash*1610612741) ^ VersionGetHashCode(a.Version);
			if ( (options & SigComparerOptions.CompareAssemblyLocale) != 0 )
				hash = (hash*1610612741) ^ CultureGetHashCode(a.Culture);
			return hash;
			}

		/// <summary>
		/// Checks the flagged parts in the order name, token, version, culture, then content type.
		/// When ContentType is flagged, the masked attribute bits give the final answer.
		/// </summary>
		[SuppressMessage("ReSharper", "InlineOutVariableDeclaration")]
		public static bool Equals(IAssembly? a, IAssembly? b, AssemblyNameComparerFlags flags = DefaultComparerFlags, bool mscorlibIsNotSpecial = false)
			{
			if ( a == b )
				return true;
			if ( a is null || b is null )
				return false;

			if ( mscorlibIsNotSpecial == true || !a.IsCorLib2() || !b.IsCorLib2() )
				{
				if ( (flags & AssemblyNameComparerFlags.Name) != 0 && !NameEquals(a.Name, b.Name) )
					return false;
				if ( (flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 && !TokenEquals(a.PublicKeyOrToken, b.PublicKeyOrToken) )
					return false;
				if ( (flags & AssemblyNameComparerFlags.Version) != 0 && !VersionEquals(a.Version, b.Version) )
					return false;
				if ( (flags & AssemblyNameComparerFlags.Culture) != 0 && !CultureEquals(a.Culture, b.Culture) )
					return false;
				if ( (flags & AssemblyNameComparerFlags.ContentType) != 0 )
					return ((a.Attributes ^ b.Attributes) & AssemblyAttributes.ContentType_Mask) == 0;
				}

			return true;
			}

		public static int GetHashCode(IAssembly? a, AssemblyNameComparerFlags flags = DefaultComparerFlags, bool mscorlibIsNotSpecial = false)
			{
			if ( a is null )
				return 0;

			// With the Name flag off the hash starts at 0, so a corlib assembly then hashes to 0.
			int hash = ((flags & AssemblyNameComparerFlags.Name) == 0) ? 0 : (mscorlibIsNotSpecial == false && a.IsCorLib2()) ? NameGetHashCode("mscorlib") : NameGetHashCode(a.Name);
			if ( mscorlibIsNotSpecial == false && a.IsCorLib2() )
				return hash;
			if ( (flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 )
				hash = (hash*1610612741) ^ TokenGetHashCode(a.PublicKeyOrToken);
			if ( (flags & AssemblyNameComparerFlags.Version) != 0 )
				hash = (hash*1610612741) ^ VersionGetHashCode(a.Version);
			if ( (flags & AssemblyNameComparerFlags.Culture) != 0 )
				hash = (hash*1610612741) ^ CultureGetHashCode(a.Culture);
			// & binds tighter than ^, so only the masked content-type bits are mixed in, the same
			// bits Equals compares.
			if ( (flags & AssemblyNameComparerFlags.ContentType) != 0 )
				hash = (hash*1610612741) ^ ( int )a.Attributes&( int )AssemblyAttributes.ContentType_Mask;
			return hash;
			}
		}
	}
