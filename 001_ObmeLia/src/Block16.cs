using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 16 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = Size)]
readonly struct Block16
{
	/// <summary>
	/// Pack equals Size here; both come from this constant.
	/// </summary>
	public const byte Size = 16;
}

#endregion
