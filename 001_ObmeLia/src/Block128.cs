using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 128 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 128)]
readonly struct Block128
{
	/// <summary>
	/// Keep this value and the StructLayout Size in step.
	/// </summary>
	public const byte Size = 128;
}

#endregion
