/*
 * A value type naming a target framework by identifier, version, optional profile and optional
 * display name, convertible to and from the text "Identifier,Version=vX.Y[,Profile=P]". FullName
 * builds that text lazily and caches it, while _TryParse reads it back and reports a result code
 * that TryParse turns into a bool and Parse into an exception. Static helpers find, read and
 * rewrite a TargetFrameworkAttribute in a dnlib custom attribute collection: reading goes through
 * TryParse and writing stores ToString output plus an optional FrameworkDisplayName named
 * argument. A separate moniker parser turns strings such as "net472", "netstandard2.0" or
 * "net8.0-windows" into a TargetFramework category and a Version. Equality and hashing use
 * Identifier, Version and Profile only, never DisplayName or the cached text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;
using ObmeLia.Globalization;
using ObmeLia.Runtime.InteropServices;
using ObmeLia.Threading;

namespace ObmeLia.ILSupport
{
	[Serializable]
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public partial struct FrameworkName : IEquatable<FrameworkName>
	{
		public static readonly Version DefaultVersion = new(0, 0, 0, 0);
		/// <summary>
		/// Only its Major is read: a dotted "net" moniker with a major version of 5 or more is
		/// reported as TargetFramework.NET rather than Framework.
		/// </summary>
		public static readonly Version FirstNonCoreVersion = new(5, 0);

		/// <summary>
		/// The char forms are used when splitting and matching in _TryParse, and the string forms
		/// below are concatenated into FullName.
		/// </summary>
		private const char ComponentSeparator = ',';
		private const char KeyValueSeparator = '=';
		private const char VersionValuePrefix = 'v';

		private const string ComponentSeparatorString = ",";
		private const string KeyValueSeparatorString = "=";
		private const string VersionValuePrefixString = "v";
		private const string VersionKey = "Version";
		private const string ProfileKey = "Profile";

		/// <summary>
		/// A default(FrameworkName) leaves identifier and profile null despite these annotations,
		/// which is why their getters substitute string.Empty.
		/// </summary>
		[DisallowNull]
		private readonly string identifier;
		/// <summary>
		/// Null only in a default instance; every constructor rejects a null version.
		/// </summary>
		[AllowNull]
		private readonly Version version;
		[DisallowNull]
		private readonly string profile;
		/// <summary>
		/// Set only by the four-argument constructor and written out as FrameworkDisplayName; it
		/// takes no part in equality or hashing.
		/// </summary>
		[AllowNull]
		private readonly string displayName;

		/// <summary>
		/// Null until FullName is first read; it is then filled once by compare-exchange so
		/// concurrent readers agree on one instance.
		/// </summary>
		[InterlockedField]
		private string fullName;

		/// <summary>
		/// Through Unsafe.AsRef the getter writes string.Empty into the readonly field the first
		/// time it finds null, so a default instance stores empty after one read.
		/// </summary>
		public readonly string Identifier
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get =>
				Unsafe.AsRef(in identifier) ??= string.Empty;
		}

		public readonly Version Version
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get =>
				version;
		}

		public readonly string Profile
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get =>
				Unsafe.AsRef(in profile) ??= string.Empty;
		}

		public readonly string DisplayName
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get =>
				displayName;
		}

		public FrameworkName(string identifier, Version version)
		{
			displayName = default;
			fullName = default;

			if (identifier is null)
				Throw.ArgumentNullException(ThrowArg.identifier);
			if (version is null)
				Throw.ArgumentNullException(ThrowArg.version
			                            );

			this.identifier = identifier;
			this.version = version;
			this.profile = string.Empty;
		}

		/// <summary>
		/// A null profile is stored as string.Empty, so "no profile" and "empty profile" are the
		/// same value here.
		/// </summary>
		public FrameworkName(string identifier, Version version, string? profile)
		{
			displayName = default;
			fullName = default;

			if (identifier is null)
				Throw.ArgumentNullException(ThrowArg.identifier);
			if (version is null)
				Throw.ArgumentNullException(ThrowArg.version
			                            );

			this.identifier = identifier;
			this.version = version;
			this.profile = profile ?? string.Empty;
		}

		public FrameworkName(string identifier,
		                     Version version,
		                     string? profile = null,
		                     string? definition = null)
		{
			fullName = default;

			if (identifier is null)
				Throw.ArgumentNullException(ThrowArg.identifier);
			if (version is null)
				Throw.ArgumentNullException(ThrowArg.version
			                            );

			this.identifier = identifier;
			this.version = version;
			this.profile = profile ?? string.Empty;
			this.displayName = definition;
		}

		/// <summary>
		/// "Identifier,Version=vX.Y" with ",Profile=P" when there is a profile, the text TryParse reads
		/// back. Built on first read and cached; a racing thread's copy is dropped.
		/// </summary>
		public string FullName
		{
			[SkipLocalsInit]
			get
			{
				// Taken by ref so the cache is written into this instance; a copy made before the
				// first read keeps its own separate cache.
				ref string fullName = ref this.fullName;
				// For identifier "net", version 4.7.2 and no profile the text is
				// "net,Version=v4.7.2"; with profile "Client" it becomes
				// "net,Version=v4.7.2,Profile=Client".
				if (Internal2.InterlockedRead(in fullName) is null)
					_ = Interlocked.CompareExchange(ref fullName,
					                                Identifier + ComponentSeparatorString + VersionKey + KeyValueSeparatorString + VersionValuePrefixString + Version
					                              + (Profile.Length == 0 ? string.Empty : ComponentSeparatorString + ProfileKey + KeyValueSeparatorString + Profile),
					                                null);
				// Returns whichever string won the compare-exchange, not necessarily the one this
				// thread built.
				return fullName;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(FrameworkName a, FrameworkName b) =>
			a.Equals(in b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(FrameworkName a, FrameworkName b) =>
			!a.Equals(in b);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(
			in FrameworkName a,
			in FrameworkName b
		)
		{
			// Equals(in b) is not a readonly member, so the compiler still copies a before the call.
			return a.Equals(in b);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Equals(FrameworkName a, FrameworkName b) =>
			a.Equals(in b);

		/// <summary>
		/// Checks run in the order version, identifier, profile and stop at the first mismatch.
		/// </summary>
		public bool Equals(in FrameworkName other) =>
			AssemblyComparerX.VersionEquals(Version, other.Version)
			&& StringX.Equals2(Identifier, other.Identifier)
			&& StringX.Equals2(Profile, other.Profile);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(FrameworkName other) =>
			this.Equals(in other);

		public override string ToString() =>
			FullName;

		/// <summary>
		/// XORs the hashes of the same three members Equals compares, so equal values hash alike.
		/// </summary>
		public override int GetHashCode() =>
			StringX.GetHashCode2(Identifier) ^
			AssemblyComparerX.VersionGetHashCode(Version) ^
			StringX.GetHashCode2(Profile);

		/// <summary>
		/// On any failure result is default, because _TryParse assigns it before its first return.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryParse(
			string? value,
			out FrameworkName result
		) =>
			_TryParse(value, out result) == ParsingResultCode.Success;

		/// <summary>
		/// Each failure code becomes its own exception; InvalidName has no case and takes the
		/// default message.
		/// </summary>
		[SkipLocalsInit]
		public static FrameworkName Parse(string? value)
		{
			switch (_TryParse(value, out FrameworkName result))
			{
				case ParsingResultCode.Success:
					return result;
				case ParsingResultCode.ArgNull:
					Throw.ArgumentNullException(ThrowArg.value);
					break;
				case ParsingResultCode.InvalidVersion:
					Throw.ArgumentException("FrameworkName version component is invalid.");
					break;
				case ParsingResultCode.MissingVersion:
					Throw.ArgumentException("FrameworkName version component is missing.");
					break;
				// TooShort leaves the switch and reaches the final throw, whose message covers
				// both too few and too many components.
				case ParsingResultCode.TooShort:
					break;
				default:
					Throw.ArgumentException("FrameworkName is invalid.");
					break;
			}

			throw Error.ArgumentException(
				"FrameworkName cannot have less than two components or more than three components."
			);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static CustomAttribute? GetTargetFrameworkAttribute(
			CustomAttributeCollection col
		)
		{
			// A null collection gives null instead of throwing.
			return col?.Find("System.Runtime.Versioning.TargetFrameworkAttribute");
		}

		[SkipLocalsInit]
		public void SetTargetFrameworkAttribute(CustomAttributeCollection collection,
		                                        ModuleDef source)
		{
			if (collection is null)
			{
				Throw.ArgumentNullException(ThrowArg.collection);
			}

			if (source is null)
			{
				Throw.ArgumentNullException(ThrowArg.source);
			}

			// An existing attribute is reused only when its first constructor argument is typed as
			// string. Otherwise a new attribute is built and takes the old one's place.
			CustomAttribute? attribute = GetTargetFrameworkAttribute(collection);
			if (attribute is not null
			    && attribute.ConstructorArguments is {Count: >= 1} constructorArgs)
			{
				CAArgument argument = constructorArgs[0];
				if (argument.Type is {ElementType: ElementType.String})
				{
					// The first argument keeps its existing type signature and receives the same
					// text FullName produces.
					constructorArgs[0] = new CAArgument(argument.Type, ToString());

					// With no display name any existing named arguments are left as they are.
					if (DisplayName is null)
						return;

					// Only the first named argument is checked. If it is not a string
					// FrameworkDisplayName, control falls through and a new attribute replaces
					// this one.
					if (attribute.NamedArguments is {Count: >= 1} namedArgs

					 && namedArgs[0] is var p
					 && ObmeLia.Comparison.Equality.Generic.NameComparerX.Equals(p.Name, "FrameworkDisplayName")
					 && p.Type is {ElementType: ElementType.String}
					 && p.ArgumentType is
						                  {
											  ElementType: ElementType.String
										  })
					{
						// CANamedArgument is a class in dnlib, so setting Value changes the
						// argument stored on the attribute.
						p.Value = DisplayName;
						return;
					}
				}
			}

			// The attribute may appear once only.
			if (attribute is not null)
				_ = collection.Remove(attribute);

			// The replacement targets a void instance constructor taking one string on
			// System.Runtime.Versioning.TargetFrameworkAttribute, resolved through the source
			// module's corlib types.
			ICorLibTypes corLibTypes = source.CorLibTypes;
			CorLibTypeSig stringType = corLibTypes.String;
			attribute =
				new CustomAttribute(new MemberRefUser(source,
				                                      UTF8StringPool._ctor
				                                    , MethodSig
					                                      .CreateInstance(corLibTypes.Void
					                                                    , stringType)
				                                    , corLibTypes
					                                   .GetTypeRef(
						                                    "System.Runtime.Versioning"
						                                  , "TargetFrameworkAttribute"
					                                    )));

			// The attribute joins the collection first; its argument lists are filled afterwards
			// through the same object.
			collection.Add(attribute);

			IList<CAArgument> newConstructorArgs = attribute.ConstructorArguments;
			// Cleared so the list holds exactly one constructor argument.
			newConstructorArgs.Clear();
			newConstructorArgs.Add(new CAArgument(stringType, ToString()));

			IList<CANamedArgument> namedArgumentsList = attribute.NamedArguments;
			namedArgumentsList.Clear();
			if (DisplayName is not null)
			{
				// Written as a property (isField is false) named FrameworkDisplayName, and only
				// when DisplayName is set.
				namedArgumentsList.Add(new CANamedArgument(isField: false,
				                                           stringType,
				                                           UTF8StringPool.Intern(
					                                            "FrameworkDisplayName")
				                                         , new CAArgument(stringType
				                                                        , DisplayName)));
			}
		}

		/// <summary>
		/// A null collection, a missing attribute, or an argument count other than one gives false
		/// with a default result.
		/// </summary>
		[SkipLocalsInit]
		public static bool TryGetFrameworkName(CustomAttributeCollection? collection,
		                                       out FrameworkName result)
		{
			if (collection is not null)
			{
				CustomAttribute? attribute = GetTargetFrameworkAttribute(collection);
				// The attribute must have exactly one constructor argument. A string read from
				// metadata is a UTF8String; a non-string value becomes null, and TryParse then
				// fails with ArgNull.
				if (attribute?.ConstructorArguments is {Count: 1} args)
				{
					CAArgument arg = args[0];
					return TryParse(arg.Value is UTF8String s ? s.String : arg.Value as string, out result);
				}
			}

			result = default;
			return false;
		}

		/// <summary>
		/// Both a missing attribute and unparsable attribute text end in the same
		/// ArgumentException.
		/// </summary>
		[SkipLocalsInit]
		public static FrameworkName GetFrameworkName(CustomAttributeCollection? collection)
		{
			if (collection is null)
				Throw.ArgumentNullException(ThrowArg.collection);

			if (!TryGetFrameworkName(collection, out FrameworkName result))
				Throw.ArgumentException("FrameworkName is invalid.");

			return result;
		}

		/// <summary>
		/// Passing true makes the private parser raise its own ArgumentException or FormatException
		/// naming the moniker.
		/// </summary>
		[SkipLocalsInit]
		public static TargetFramework ParseTargetFrameworkMoniker(
			string targetFrameworkMoniker,
			out Version? targetFrameworkVersion
		)
		{
			if (!TryParseTargetFrameworkMoniker(targetFrameworkMoniker, out TargetFramework result, out targetFrameworkVersion, true))
				Throw.FormatException_InvalidString();

			return result;
		}

		/// <summary>
		/// The non-throwing variant still throws ArgumentNullException for a null moniker.
		/// </summary>
		public static bool TryParseTargetFrameworkMoniker(
			string targetFrameworkMoniker,
			out TargetFramework targetFramework,
			[MaybeNullWhen(false)] out Version? targetFrameworkVersion
		) =>
			TryParseTargetFrameworkMoniker(targetFrameworkMoniker,
			                               out targetFramework,
			                               out targetFrameworkVersion,
			                               false);

		[SkipLocalsInit]
		private static bool TryParseTargetFrameworkMoniker(string targetFrameworkMoniker,
		                                                  out TargetFramework targetFramework,
		                                                  [MaybeNullWhen(false)] out Version? targetFrameworkVersion,
		                                                  bool throwOnError)
		{
			if (targetFrameworkMoniker is null)
			{
				Throw.ArgumentNullException(nameof(targetFrameworkMoniker
				                               ));
			}

			// Lowercased so the prefix checks ignore case; error messages therefore quote the
			// lowered text.
			targetFrameworkMoniker =
				targetFrameworkMoniker.ToLowerInvariant();

			// A negative Build yields a two-part version and a negative Revision a three-part one,
			// so "net47" gives 4.7 rather than 4.7.0.0.
			static Version? CreateVersion((int Major, int Minor, int Build, int Revision) comp)
			{
				return comp.Build >= 0
					       ? comp.Revision >= 0
						         ? new Version(comp.Major,
						                       comp.Minor,
						                       comp.Build,
						                       comp.Revision
						                      )
						         : new Version(comp.Major,
						                       comp.Minor,
						                       comp.Build
						                      )
					       : new Version(comp.Major,
					                     comp.Minor);
			}

			int index = targetFrameworkMoniker.IndexOf('-');
	/* try net5.0+ scheme: `net{major.minor.revision-os}` */
			if (index != -1)
			{
				targetFrameworkMoniker = StringX.RemoveFast(targetFrameworkMoniker, index);
			}

			bool tryDotNotationVersion = false;
			string versionStr;

			// "netcoreapp" and "netstandard" both begin with "net", so they must be tested before
			// the plain "net" prefix; 10 and 11 are their lengths.
			if (Ordinal.StartsWithOrdinal(targetFrameworkMoniker, "netcoreapp"))
			{
				targetFramework = TargetFramework.Core;
				versionStr = StringX.SubstringFast(targetFrameworkMoniker, 10);
			}
			else if (Ordinal.StartsWithOrdinal(targetFrameworkMoniker, "netstandard"))
			{
				targetFramework = TargetFramework.Standard;
				versionStr = StringX.SubstringFast(targetFrameworkMoniker, 11);
			}
			else if (Ordinal.StartsWithOrdinal(targetFrameworkMoniker, "net"))
			{
				// Only this branch tries the dot-less digit form, and only it can later be
				// reclassified as NET.
				targetFramework = TargetFramework.Framework;
				versionStr = StringX.SubstringFast(targetFrameworkMoniker, 3);
				tryDotNotationVersion = true;
			}
			else
			{
				if (throwOnError)
					throw new ArgumentException($"Unsupported target framework moniker: '{targetFrameworkMoniker}'.",
					                            nameof(targetFrameworkMoniker)
					                           );

				targetFramework = TargetFramework.Unknown;
				targetFrameworkVersion = default;
				return false;
			}

			if (tryDotNotationVersion
			    && versionStr.IndexOf('.') == -1
			    && uint.TryParse(versionStr, out uint netVersion))
			{
				// Digit split for dot-less monikers: truncate is 10 to the power (digit count -
				// 1). For "net472", netVersion 472 gives truncate 100, major 4, minor 7, build 2.
				// Minor is 0 for a single digit ("net5"), and revision is read only while
				// truncate is still above 1, so a fourth digit is needed for it.
				uint truncate = (uint) Math.Pow(10d, (uint) Math.Log10(netVersion));
				int major = (int) (netVersion / truncate),
				    minor = truncate > 1 ? (int) ((netVersion %= truncate) / (truncate /= 10)) : 0,
				    build = truncate > 1
					            ? (int) ((netVersion %= truncate) / (truncate /= 10))
					            : -1,
				    revision = truncate > 1
					               ? (int) (netVersion % truncate / (truncate / 10))
					               : -1;

				// This path returns Framework whatever the major, so "net5" gives Framework with
				// version 5.0; the NET reclassification below applies only to dotted versions.
				targetFrameworkVersion = CreateVersion((major, minor, build, revision));
				return true;
			}

			// "netcoreapp3.1" gives Core 3.1 and "net8.0" gives Framework turned NET, while
			// "netstandard2" fails because Version.TryParse needs at least major and minor.
			if (Version.TryParse(versionStr, out targetFrameworkVersion))
			{
				if (targetFramework == TargetFramework.Framework
				    && targetFrameworkVersion.Major >= FirstNonCoreVersion.Major)
					targetFramework = TargetFramework.NET;

				return true;
			}

			if (throwOnError)
				throw new FormatException($"Invalid version in target framework moniker: '{targetFrameworkMoniker}'.");

			targetFramework = TargetFramework.Unknown;
			targetFrameworkVersion = default;
			return false;
		}


		/// <summary>
		/// Reads "Identifier,Version=vX.Y[,Profile=P]": two or three components split by ',', each
		/// part trimmed; keys match ignoring case and the 'v' before the version is optional.
		/// </summary>
		[SkipLocalsInit]
		private static ParsingResultCode _TryParse(string? value, out FrameworkName result)
		{
			result = default;
			if (value is null)
				return ParsingResultCode.ArgNull;

			// "net, Version=v4.0, Profile=Client" splits into three components; the spaces are
			// removed by the Trim calls below.
			string[] components = value.Split(ComponentSeparator);
			// More than three components also returns TooShort, so Parse gives one message for
			// both limits.
			if (components.Length < 2 || components.Length > 3)
				return ParsingResultCode.TooShort;

			string identifier = components[0].Trim();
			if (identifier.Length == 0)
				return ParsingResultCode.InvalidName;

			Version? version = null;
			string? profile = null;
			// A key that repeats overwrites the earlier value, so the last Version or Profile
			// wins.
			for (int i = 1; i < components.Length; i++)
			{
				string component = components[i];
				int separator = component.IndexOf(KeyValueSeparator);
				// Each component needs exactly one '='; none, or a second one inside the value, is
				// InvalidName.
				if (separator == -1 || separator != component.LastIndexOf(KeyValueSeparator))
					return ParsingResultCode.InvalidName;

				string key = component.Substring(0, separator).Trim(), text = component.Substring(separator + 1).Trim();
				if (key.Equals(VersionKey, StringComparison.OrdinalIgnoreCase))
				{
					// A single leading 'v' or 'V' is removed, so "v4.0" and "4.0" both parse, but
					// "v4" fails because Version needs two parts.
					if (text.Length != 0 && (text[0] == VersionValuePrefix || text[0] == 'V'))
						text = text.Substring(1);
					if (!Version.TryParse(text, out version))
						return ParsingResultCode.InvalidVersion;
				}
				else if (key.Equals(ProfileKey, StringComparison.OrdinalIgnoreCase))
					profile = text;
				else
					return ParsingResultCode.InvalidName;
			}

			// A Profile given without any Version ends here as MissingVersion.
			if (version is null)
				return ParsingResultCode.MissingVersion;

			result = new FrameworkName(identifier, version, profile);
			return ParsingResultCode.Success;
		}

		/// <summary>
		/// Only _TryParse produces these codes; TryParse checks for Success alone and Parse maps
		/// each failure to an exception message.
		/// </summary>
		private enum ParsingResultCode: byte
		{
			Success = 0,
			ArgNull = 1,
			InvalidName = 2,
			InvalidVersion = 3,
			MissingVersion = 4,
			TooShort = 5,
		}
	}
}
