using System.Runtime.InteropServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// The raw storage of a <see cref="decimal"/>: part0 is the flags (sign and scale), part3 the high
/// 32 bits and part2 the low 64 bits of the value; part1 covers part0 and part3 together.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal readonly struct DecimalBits
{
	[FieldOffset(0)]
	public readonly uint part0;
	[FieldOffset(0)]
	public readonly ulong part1;
	[FieldOffset(8)]
	public readonly ulong part2;
	[FieldOffset(4)]
	public readonly uint part3;
	[FieldOffset(0)]
	public readonly decimal Value;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public DecimalBits(decimal value)
		=> Value = value;
}
