using System.Runtime.InteropServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// A <see cref="float"/> and its bits in one slot; equality compares the bits.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
internal readonly struct UInt32OrSingle : IEquatable<UInt32OrSingle>
{
	[FieldOffset(0)]
	public readonly uint AsUInt32;
	[FieldOffset(0)]
	public readonly float AsSingle;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public UInt32OrSingle(float value)
		=> AsSingle = value;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public bool Equals(UInt32OrSingle other) => AsUInt32 == other.AsUInt32;
}
