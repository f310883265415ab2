/*
 * Converts a blob into an 8-bit unsigned integer. It returns null when the blob is exactly one
 * byte long, and otherwise returns an error message with the result set to zero.
 */
using ObmeLia.Memory;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace ObmeLia.ILSupport
{
    internal static class BlobConverter
	{
		public static string? ToByte(byte[]? blob, out byte result)
		{
			if (blob is not null && Internal2.GetLengthNu(blob) == 1)
			{
				result = Unsafe.GetArrayDataReference(blob);
				return null;
			}

			result = default;
			return blob is null
						? "Blob expected for an 8-bit unsigned integer."
						: "Blob must be 1 byte in size for an 8-bit unsigned integer.";
		}
	}
}
