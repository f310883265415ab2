using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 24 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 8)]
readonly struct Block24
{
	/// <summary>
	/// Pack is 8, so 24 bytes hold three aligned 8-byte slots.
	/// </summary>
	public const byte Size = 24;
}

#endregion
