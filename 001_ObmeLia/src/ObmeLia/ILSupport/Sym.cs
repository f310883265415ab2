using System;
using System.Runtime.CompilerServices;

#pragma warning disable CA1069

namespace ObmeLia.ILSupport;

internal static partial class Sym
{

	/// <summary>
	/// The ASCII gap between lower and upper case letters; OR-ing it into a letter lowers it.
	/// </summary>
	public const char ToAsciiLower = (char)(Ascii.a - Ascii.A);
	/// <summary>
	/// The complement mask; AND-ing a lower-case letter with it gives upper case.
	/// </summary>
	public const char ToAsciiUpper = unchecked((char)~ToAsciiLower);

	/// <summary>
	/// The lowering mask repeated in each 16-bit lane, so two or four UTF-16 characters can be
	/// lowered with one OR.
	/// </summary>
	public const uint ToAsciiLower32 = (uint)ToAsciiLower << 16 | ToAsciiLower;
	public const ulong ToAsciiLower64 = (ulong)ToAsciiLower32 << 32 | ToAsciiLower32;

	/// <summary>
	/// One bit per ASCII code: the starting (s) and continuing (c) characters of words (W), which
	/// are ilasm identifiers, and of op-code or label mnemonics (O), which also continue with '.',
	/// as in "ldc.i4.0".
	/// </summary>
	private static readonly UInt128 sW = Bits("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$@?`"),
		cW = sW | Bits("0123456789"),
		sO = sW,
		cO = cW | Bits(".");

	private static UInt128 Bits(string chars)
	{
		UInt128 bits = UInt128.Zero;
		foreach (char c in chars)
			bits |= UInt128.One << c;
		return bits;
	}

	/// <summary>Reads the bit of table at index, which must be below 128.</summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static bool ReadBool(in UInt128 table, int index) => ((table >> index) & UInt128.One) != UInt128.Zero;

																														#region Word Characters

	/// <summary>
	/// The shift test rejects every value of 128 or above before the table lookup, so the table
	/// only needs ASCII entries.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsValidStartingWordChar(char c) => unchecked((uint)c >> 7) == 0 && ReadBool(in sW, c);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsValidContinuingWordChar(char c) => unchecked((uint)c >> 7) == 0 && ReadBool(in cW, c);

	/// <summary>
	/// The int overload also rejects negative values, since they become large when cast to uint.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsValidStartingWordChar(int c) => unchecked((uint)c >> 7) == 0 && ReadBool(in sW, c);

																														#endregion Word Characters
																														#region Op-Code/Label Characters

	/// <summary>Checks whether the character is a valid ASCII op-code or label mnemonic character.</summary>
	/// <param name="c">The character to be checked.</param>
	/// <returns>
	/// Returns <see langword="true"/>, if <paramref name="c"/> is a valid ASCII op-code or label mnemonic character, and
	/// <see langword="false"/> if otherwise.
	/// </returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsValidStartingOpCodeOrLabelChar(char c) => unchecked((uint)c >> 7) == 0 && ReadBool(in sO, c);

	/// <summary>Checks whether the character is a valid ASCII op-code or label mnemonic character.</summary>
	/// <param name="c">The character to be checked.</param>
	/// <returns>
	/// Returns <see langword="true"/>, if <paramref name="c"/> is a valid ASCII op-code or label mnemonic character, and
	/// <see langword="false"/> if otherwise.
	/// </returns>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsValidContinuingOpCodeOrLabelChar(char c) => unchecked((uint)c >> 7) == 0 && ReadBool(in cO, c);

																														#endregion Op-Code/Label Characters
}
