using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 48 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 16)]
readonly struct Block48
{
	/// <summary>
	/// Pack is 16, so 48 bytes hold three aligned 16-byte slots.
	/// </summary>
	public const byte Size = 48;
}

#endregion
