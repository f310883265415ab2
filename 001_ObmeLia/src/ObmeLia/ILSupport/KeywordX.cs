using System.Runtime.CompilerServices;
using DK.Diagnostics;

namespace ObmeLia.ILSupport;

public static partial class KeywordX
{
	/// <summary>
	/// Range bounds for parsed keywords; IsDefined rejects any parse result whose byte value is
	/// below MinValue.
	/// </summary>
	public const Keyword MinValue = Keyword.VOID;
	public const Keyword MaxValue = Keyword.MATH;

	[SkipLocalsInit]
	public static bool IsDefined(string? value)
	{
		// Null or empty input is never a keyword; BCL, MSCORLIB and ASSEMBLY parse but are not
		// reported as defined.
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

		// On failure the out value is VOID, the same as MinValue.
		result = Keyword.VOID;
		return false;
	}
}
