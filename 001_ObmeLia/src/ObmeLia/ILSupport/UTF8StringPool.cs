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
	/// Interned strings keyed by their .NET text; V builds the value on a miss, and E encodes it.
	/// </summary>
	private static readonly ConcurrentDictionary<string, UTF8String> P;
	private static readonly Func<string, UTF8String> V;
	private static readonly UTF8Encoding E;

	/// <summary>
	/// Shared instances for names compared or emitted often, so callers need not build them each
	/// time.
	/// </summary>
	internal static readonly UTF8String _ctor				= UTF8String.Create(Xilz.ctor);
	internal static readonly UTF8String _cctor				= UTF8String.Create(Xilz.cctor);
	internal static readonly UTF8String Type				= UTF8String.Create(nameof(Type));
	internal static readonly UTF8String TypedReference		= UTF8String.Create(nameof(TypedReference));
	internal static readonly UTF8String Exception			= UTF8String.Create(nameof(Exception));
	internal static readonly UTF8String Attribute			= UTF8String.Create(nameof(Attribute));
	internal static readonly UTF8String Delegate			= UTF8String.Create(nameof(Delegate));
	internal static readonly UTF8String CompilerGeneratedAttribute = UTF8String.Create(Xilz.CompilerGeneratedAttribute);
	internal static readonly UTF8String System_Runtime_InteropServices = UTF8String.Create(Xilz._System_Runtime_InteropServices);
	internal static readonly UTF8String UnmanagedType		= UTF8String.Create(nameof(UnmanagedType));
	internal static readonly UTF8String System_Runtime_CompilerServices = UTF8String.Create(Xilz._System_Runtime_CompilerServices);
	internal static readonly UTF8String IsUnmanagedAttribute = UTF8String.Create(Xilz.IsUnmanagedAttribute);
	internal static readonly UTF8String System_Reflection	= UTF8String.Create(Xilz._System_Reflection);
	internal static readonly UTF8String AssemblyCompanyAttribute = UTF8String.Create(Xilz.AssemblyCompanyAttribute);
	internal static readonly UTF8String System_Private_CoreLib = UTF8String.Create(Xilz._System_Private_CoreLib);
	internal static readonly UTF8String netstandard			= UTF8String.Create(Xilz.netstandard);

	/// <summary>
	/// Keys an entry by the UTF-8 string's own text, so lookups by that text return this instance.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static KeyValuePair<string, UTF8String> CreateEntry(UTF8String s) => new KeyValuePair<string, UTF8String>(s.String, s);
	/// <summary>
	/// Encodes s once, gives the new value to the caller and keys the entry by s.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static KeyValuePair<string, UTF8String> CreateEntry(string s, out UTF8String result) => new KeyValuePair<string, UTF8String>(s, result = GetBytes(s));

	/// <summary>
	/// Null maps to null and empty to UTF8String.Empty without touching the pool; GetOrAdd may call
	/// V more than once under contention, but only one result is stored and returned.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)] [SkipLocalsInit]
	public static UTF8String? Intern(this string? a) => a == null ? null : a.Length != 0 ? P.GetOrAdd(a, V) : UTF8String.Empty;
}
