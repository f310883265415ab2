using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using ObmeLia.Comparison.Equality.Generic;

namespace ObmeLia.Extensions;

/// <summary>
/// Helper methods and properties for path manipulation.
/// </summary>
public static class PathX
{
	private static class _IsFileSystemCaseSensitive
	{
		public static readonly bool Value;

		/// <summary>
		/// Runs once on first access; any failure, such as an unwritable temp folder, leaves Value
		/// false.
		/// </summary>
		static _IsFileSystemCaseSensitive()
		{
			try
			{
				// Idea: create a file with upper case chars, check if file exists with lower cases chars
				string tempPath = Path.GetTempPath();
				// The GUID keeps concurrent processes from colliding, which CreateNew would
				// otherwise reject.
				string testFileName = $"CASESENSITIVETEST {Guid.NewGuid():N}";
				string testFilePath = Path.Combine(tempPath, testFileName);

				// DeleteOnClose removes the probe file when it is closed, so nothing is left
				// behind in the temp folder.
				FileStream testFile = new(
					path: testFilePath,
					mode: FileMode.CreateNew, access: FileAccess.ReadWrite, share: FileShare.None,
					bufferSize: FileX.DefaultBufferSize, // good balance
					options: FileOptions.DeleteOnClose);

				try
				{
					// The probe name has upper-case letters, so the lower-cased path only finds it
					// when names ignore case.
					Value = !FileX.Exists(testFilePath.ToLowerInvariant());
				}
				finally
				{
					testFile.Close();
				}
			}
			catch (Exception)
			{
				Value = false;
			}
		}
	}

	/// <summary>
	/// <c>true</c> if the current file system is case sensitive.
	/// </summary>
	public static bool IsFileSystemCaseSensitive
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => _IsFileSystemCaseSensitive.Value;
	}

	/// <summary>
	/// A default comparer that considers full pathes like 'C:\windows\NOTEPAD.exe' and 'c:\WINDOWS\notepad.EXE' equal.
	/// <para>Sample usage: <c>0 == PathX.DefaultComparer.Compare(a, b)</c></para>
	/// </summary>
	public static PathComparer DefaultComparer
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => PathComparer.Default;
	}

	/// <summary>
	/// Returns the full path of <paramref name="path" />, lower-cased when <paramref name="ignoreCase" /> is <c>true</c>,
	/// so that paths can be compared. An effectively empty path gives an empty string.
	/// </summary>
	/// <param name="path">The path to convert.</param>
	/// <param name="ignoreCase"><c>true</c> to lower-case the result.</param>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	public static string GetComparableFullPath(
		[DisallowNull]
		string path,
		bool ignoreCase = true)
	{
		if (path is null) Throw.ArgumentNullException_path();
		// Checked before GetFullPath so blank input yields an empty string.
		if (FileX.IsEffectivelyEmpty(path)) return string.Empty;

		path = FileX.GetFullPath(path);

		return ignoreCase ? path.ToLowerInvariant() : path;
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	public static string GetComparableFullPath(
		[DisallowNull]
		this FileSystemInfo file,
		bool ignoreCase = true)
	{
		if (file is null) Throw.ArgumentNullException(ThrowArg.file);

		return GetComparableFullPath(file.FullName, ignoreCase);
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static bool Equals(string? a, string? b)
	{
		if (ReferenceEquals(a, b)) return true;
		if (a is null || b is null) return false;

		// Comparison always ignores case, whatever IsFileSystemCaseSensitive reports.
		return StringX.EqualsIgnoreCase(GetComparableFullPath(a, false), GetComparableFullPath(b, false));
	}
}
