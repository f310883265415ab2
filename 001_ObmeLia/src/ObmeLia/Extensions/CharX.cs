/*
 * Holds the char size as constants (2 bytes, 16 bits, each with its shift) and provides an ASCII
 * letter test.
 */
using System.Runtime.CompilerServices;

namespace ObmeLia.Extensions;

public static class CharX
{
	public const byte SizeShift = 1;
	public const byte Size = (byte)(1 << SizeShift);

	public const byte BitSizeShift = SizeShift + 3; // == 4
	public const byte BitSize = (byte)(1 << BitSizeShift);

	/// <summary>
	/// ORing with 32 lowercases a letter. The uint cast turns anything below 'a' into a huge
	/// number, so one compare covers 'a'..'z'. For example, 'Q' is 81, 81|32 is 113, and 113-97 is
	/// 16, which is below 26.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool IsAsciiLetter(this char value) => (value <= 127) && ((uint)((value | 32) - 97) < 26);
}
