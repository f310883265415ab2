/*
 * Interns .NET strings as dnlib UTF8String values in a process-wide concurrent dictionary, so
 * repeated text shares one encoded instance. Intern is the entry point: null and empty strings
 * skip the pool, and other strings go through GetOrAdd. A miss there calls valueFactory and so
 * GetBytes with the shared encoding. Frequently used names are built up front as separate static
 * UTF8String fields, and the CreateEntry helpers form key/value pairs keyed by the .NET text.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using dnlib.DotNet;

namespace ObmeLia.ILSupport;

internal static partial class UTF8StringPool
{
	/// <summary>
	/// Interned strings keyed by their .NET text; valueFactory builds the value on a miss, and
	/// encoding encodes it.
	/// </summary>
	private static readonly ConcurrentDictionary<string, UTF8String> pool = new();
	/// <summary>
	/// Held in a field so every Intern call passes the same delegate instance to GetOrAdd.
	/// </summary>
	private static readonly Func<string, UTF8String> valueFactory = GetBytes;
	/// <summary>
	/// No byte order mark is emitted, and because throwOnInvalidBytes is false, invalid input such
	/// as a lone surrogate is replaced by U+FFFD rather than causing an exception.
	/// </summary>
	private static readonly UTF8Encoding encoding = new(false, false);

	/// <summary>
	/// Built once during type initialization from constant text or a nameof result; for example,
	/// nameof(Type) gives "Type".
	/// </summary>
	internal static readonly UTF8String _ctor				= new UTF8String(Xilz.ctor);
	internal static readonly UTF8String _cctor				= new UTF8String(Xilz.cctor);
	internal static readonly UTF8String Type				= new UTF8String(nameof(Type));
	internal static readonly UTF8String TypedReference		= new UTF8String(nameof(TypedReference));
	internal static readonly UTF8String Exception			= new UTF8String(nameof(Exception));
	internal static readonly UTF8String Attribute			= new UTF8String(nameof(Attribute));
	internal static readonly UTF8String Delegate			= new UTF8String(nameof(Delegate));
	internal static readonly UTF8String CompilerGeneratedAttribute = new UTF8String(Xilz.CompilerGeneratedAttribute);
	internal static readonly UTF8String System_Runtime_InteropServices = new UTF8String(Xilz._System_Runtime_InteropServices);
	internal static readonly UTF8String UnmanagedType		= new UTF8String(nameof(UnmanagedType));
	internal static readonly UTF8String System_Runtime_CompilerServices = new UTF8String(Xilz._System_Runtime_CompilerServices);
	internal static readonly UTF8String IsUnmanagedAttribute = new UTF8String(Xilz.IsUnmanagedAttribute);
	internal static readonly UTF8String System_Reflection	= new UTF8String(Xilz._System_Reflection);
	internal static readonly UTF8String AssemblyCompanyAttribute = new UTF8String(Xilz.AssemblyCompanyAttribute);
	internal static readonly UTF8String System_Private_CoreLib = new UTF8String(Xilz._System_Private_CoreLib);
	internal static readonly UTF8String netstandard			= new UTF8String(Xilz.netstandard);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static KeyValuePair<string, UTF8String> CreateEntry(UTF8String s) => new KeyValuePair<string, UTF8String>(s.String, s);
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static UTF8String GetBytes(string s) => new UTF8String(encoding.GetBytes(s));
	/// <summary>
	/// Encodes s once and returns the same UTF8String both as the pair's value and through result.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static KeyValuePair<string, UTF8String> CreateEntry(string s, out UTF8String result) => new KeyValuePair<string, UTF8String>(s, result = GetBytes(s));

	/// <summary>
	/// Null maps to null and empty to UTF8String.Empty without touching the pool; GetOrAdd may call
	/// valueFactory more than once under contention, but only one result is stored and returned.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] [SkipLocalsInit]
	public static UTF8String? Intern(this string? a) => a == null ? null : a.Length != 0 ? pool.GetOrAdd(a, valueFactory) : UTF8String.Empty;
}
