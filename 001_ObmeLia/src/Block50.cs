using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 50 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 2)]
readonly struct Block50
{
	/// <summary>
	/// Pack is 2, so this size need not be a power of two.
	/// </summary>
	public const byte Size = 50;
}

#endregion
