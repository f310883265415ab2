using System.Runtime.InteropServices;

#region Typedefs

/// <summary>
/// Represents the particles combinated of 32 bytes as a block structure.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = Size, Pack = 32)]
readonly struct Block32
{
	/// <summary>
	/// Keep this value and the StructLayout Size in step.
	/// </summary>
	public const byte Size = 32;
}

#endregion
