using System.Runtime.InteropServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// A <see cref="double"/> and its bits in one slot; equality compares the bits.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal readonly struct UInt64OrDouble : IEquatable<UInt64OrDouble>
{
	[FieldOffset(0)]
	public readonly ulong AsUInt64;
	[FieldOffset(0)]
	public readonly double AsDouble;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public UInt64OrDouble(double value)
		=> AsDouble = value;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool Equals(UInt64OrDouble other) => AsUInt64 == other.AsUInt64;
}
