using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 576 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 64)]
readonly struct Block576
{
	/// <summary>
	/// This is ushort because 576 does not fit in a byte.
	/// </summary>
	public const ushort Size = 576;
}

#endregion
