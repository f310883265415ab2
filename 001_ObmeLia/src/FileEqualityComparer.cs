using System;
using System.IO;
using System.Runtime.CompilerServices;
using static System.StringComparer;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Files match by full path ignoring case. Null is not checked, so a null file throws unless both
/// are the same reference.
/// </summary>
internal sealed class FileEqualityComparer : EqualityComparerBase<FileInfo> {

	[MethodImpl(AggressiveInlining)]
	private FileEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(FileInfo file, FileInfo comparand) {
		return file == comparand || OrdinalIgnoreCase.Equals(file.FullName, comparand.FullName);
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(FileInfo file) {
		return OrdinalIgnoreCase.GetHashCode(file.FullName);
	}

	public static readonly FileEqualityComparer Default = new FileEqualityComparer();
}
