/*
 * Maps ilasm keyword text to Keyword values. TryParse and IsDefined both reject null or empty
 * strings. Otherwise they pass a reference to the first char and the length to TryParseHelper,
 * which matches the whole span against fixed spellings. IsDefined also rejects the bcl, mscorlib
 * and assembly keywords and any value whose byte is below MinValue.
 */
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport;

public static partial class KeywordX
{
	public const Keyword MinValue = Keyword.VOID;
	public const Keyword MaxValue = Keyword.MATH;

	[SkipLocalsInit]
	public static bool IsDefined(string? value)
	{
		// The three excluded keywords still parse, so TryParse("bcl") returns true while
		// IsDefined("bcl") returns false; both sides of the byte comparison are compared as
		// unsigned.
		return value != null && value.Length != 0
												&& TryParseHelper(in ObmeLia.Memory.Unsafe.GetFirstCharReference(value), value.Length, out Keyword kwd)
												&& (byte)kwd >= (uint)MinValue && kwd != Keyword.BCL
												&& kwd != Keyword.MSCORLIB && kwd != Keyword.ASSEMBLY;
	}

	[SkipLocalsInit]
	public static bool TryParse(string? value, out Keyword result)
	{
		if (value != null && value.Length != 0)
			return TryParseHelper(in ObmeLia.Memory.Unsafe.GetFirstCharReference(value), value.Length, out result);

		// On failure the result is VOID, the same value that "void" parses to, so only the return
		// value tells the two cases apart.
		result = Keyword.VOID;
		return false;
	}

	/// <summary>
	/// Parses the length chars starting at value; keywords are matched case-sensitively, as
	/// ilasm does.
	/// </summary>
	[SkipLocalsInit]
	public static bool TryParseHelper(in char value, int length, out Keyword result)
	{
		// The span covers exactly length chars from value, so the caller must make that many chars
		// readable. Each case needs an exact, whole-span match: "int32" gives INT32, but "int32x"
		// or "int3" fall through to the failure path.
		switch (System.Runtime.InteropServices.MemoryMarshal.CreateReadOnlySpan(in value, length))
		{
			case "bcl": result = Keyword.BCL; return true;
			case "mscorlib": result = Keyword.MSCORLIB; return true;
			case "assembly": result = Keyword.ASSEMBLY; return true;
			case "void": result = Keyword.VOID; return true;
			case "bool": result = Keyword.BOOL; return true;
			case "char": result = Keyword.CHAR; return true;
			case "int": result = Keyword.INT; return true;
			case "int8": result = Keyword.INT8; return true;
			case "int16": result = Keyword.INT16; return true;
			case "int32": result = Keyword.INT32; return true;
			case "int64": result = Keyword.INT64; return true;
			case "float": result = Keyword.FLOAT; return true;
			case "float32": result = Keyword.FLOAT32; return true;
			case "float64": result = Keyword.FLOAT64; return true;
			case "bytearray": result = Keyword.BYTEARRAY; return true;
			case "uint": result = Keyword.UINT; return true;
			case "uint8": result = Keyword.UINT8; return true;
			case "uint16": result = Keyword.UINT16; return true;
			case "uint32": result = Keyword.UINT32; return true;
			case "uint64": result = Keyword.UINT64; return true;
			case "typedref": result = Keyword.TYPEDREF; return true;
			case "flags": result = Keyword.FLAGS; return true;
			case "callconv": result = Keyword.CALLCONV; return true;
			case "mdtoken": result = Keyword.MDTOKEN; return true;
			case "object": result = Keyword.OBJECT; return true;
			case "string": result = Keyword.STRING; return true;
			case "unsigned": result = Keyword.UNSIGNED; return true;
			case "native": result = Keyword.NATIVE; return true;
			case "math": result = Keyword.MATH; return true;
		}
		result = Keyword.VOID;
		return false;
	}
}
