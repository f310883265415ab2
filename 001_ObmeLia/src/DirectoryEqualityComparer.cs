using System;
using System.IO;
using System.Runtime.CompilerServices;
using static System.StringComparer;
using static System.Runtime.CompilerServices.MethodImplOptions;

/// <summary>
/// Folders match by full path ignoring case. The path text alone decides, so the same folder
/// written two ways counts as two. A null throws.
/// </summary>
internal sealed class DirectoryEqualityComparer : EqualityComparerBase<DirectoryInfo> {

	[MethodImpl(AggressiveInlining)]
	private DirectoryEqualityComparer() { }

	[MethodImpl(AggressiveInlining)]
	public override bool Equals(DirectoryInfo directory, DirectoryInfo comparand) {
		return directory == comparand || OrdinalIgnoreCase.Equals(directory.FullName, comparand.FullName);
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(DirectoryInfo directory) {
		return OrdinalIgnoreCase.GetHashCode(directory.FullName);
	}

	public static readonly DirectoryEqualityComparer Default = new DirectoryEqualityComparer();
}
