using System;
using System.IO;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

using ObmeLia.Memory;
using ObmeLia.Runtime.InteropServices;

using static System.IO.FileOptions;

using Path = System.IO.Path;
using Unsafe = ObmeLia.Memory.Unsafe;

#pragma warning disable CA1416

namespace ObmeLia.Extensions
{
	// Inside the namespace, so ArrayPool binds ObmeLia.Buffers ahead of the global System.Buffers.
	using ObmeLia.Buffers;

	/// <summary>
	/// Represents a static (Shared in Visual Basic) class containing methods for retrieving and manipulating file system information.
	/// </summary>
	public static unsafe partial class FileX
	{
		public const ushort DefaultBufferSize = 4096;

		public const char PathExtensionChar = '.';

		[SuppressUnmanagedCodeSecurity]
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, EntryPoint = "CreateDirectoryW", BestFitMapping = false, SetLastError = true)]
		private static extern bool CreateDirectoryPrivate(string path, ref SECURITY_ATTRIBUTES lpSecurityAttributes);

		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[DllImport("KERNEL32.DLL", SetLastError = true)]
		private static extern bool CloseHandle(nint handle);

		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[DllImport("KERNEL32.DLL", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "CopyFileExW", BestFitMapping = false)]
		private static extern bool CopyFileExW(string src, string dst, void* progressRoutine, void* progressData, out int cancel, int flags);

		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[DllImport("KERNEL32.DLL", ExactSpelling = true, EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
		private static extern nint CreateFilePrivate(string lpFileName, int dwDesiredAccess, FileShare dwShareMode, SECURITY_ATTRIBUTES* securityAttrs, FileMode dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

		/// <summary>
		/// CreateFileW is bound twice, returning a raw handle or a SafeFileHandle, so callers
		/// choose the ownership.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[DllImport("KERNEL32.DLL", ExactSpelling = true, EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
		private static extern SafeFileHandle CreateFileW(string lpFileName, int dwDesiredAccess, FileShare dwShareMode, SECURITY_ATTRIBUTES* securityAttrs, FileMode dwCreationDisposition, int dwFlagsAndAttributes, void* hTemplateFile);

		[SecuritySafeCritical]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.DLL", ExactSpelling = true, CharSet = CharSet.Unicode, BestFitMapping = false, SetLastError = true)]
		private static extern uint GetFullPathNameW(string lpFileName, uint nBufferLength, void* lpBuffer, void* mustBeZero);

		[SecuritySafeCritical]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.DLL", ExactSpelling = true, CharSet = CharSet.Unicode, BestFitMapping = false, SetLastError = true)]
		private static extern uint GetLongPathNameW(void* lpszShortPath, void* lpszLongPath, int cchBuffer);

		[SecuritySafeCritical]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.DLL", EntryPoint = "FormatMessageW", BestFitMapping = true, CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern int FormatMessage(int dwFlags, void* lpSource, uint dwMessageId, int dwLanguageId, void* lpBuffer, int nSize, void* arguments);

		/// <summary>
		/// Sets the error mode of a thread.
		/// </summary>
		[DllImport("KERNEL32.DLL", EntryPoint = "SetThreadErrorMode", ExactSpelling = true, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern bool SetThreadErrorMode(uint dwNewMode, out uint lpOldMode);

		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.DLL", EntryPoint = "GetFileAttributesExW", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool GetFileAttributesExPrivate(string name, uint fileInfoLevel, ref WIN32_FILE_ATTRIBUTE_DATA lpFileInformation);

		[SecuritySafeCritical]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.DLL", EntryPoint = "FindFirstFileExW", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern SafeFindHandle FindFirstFileExPrivate(string lpFileName, uint fInfoLevelId, ref WIN32_FIND_DATA lpFindFileData, uint fSearchOp, void* lpSearchFilter, int dwAdditionalFlags);

		private static SystemException Error(byte code) => code switch
		{
			0 => new IOException("The file is too long. This operation is currently limited to supporting files less than 2 gigabytes in size."),
			1 => new EndOfStreamException("Unable to read beyond the end of the stream."),
			2 or 3 => global::Error.ArgumentException(code == 2 ? "Illegal characters in path." : "The path is empty.", ThrowArg.path),
			5 => global::Error.ArgumentNullException_path(),
			4 or 6 => global::Error.ArgumentException_EmptyPath_path(),
			7 or 8 => new ArgumentNullException(
				code == 7 ? "destFullPath" : "sourceFullPath", "File name cannot be null."),
			9 or 10 => new ArgumentException("Empty file name is not legal.",
				code == 9 ? "destFullPath" : "sourceFullPath"),
			_ => global::Error.ArgumentException("Destination is too short.", ThrowArg.destFile),
		};

		#region ReadAllBytes

		/// <summary>
		/// Opens a binary file, reads the contents of the file into a byte array, and then closes the file.
		/// </summary>
		/// <param name="path">The file to open for reading.</param>
		/// <returns>A byte array containing the contents of the file.</returns>
		internal static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

		#endregion

		#region GetDirectoryName

		[SkipLocalsInit]
		private static int LastIndexOf(char* buffer, char value, uint charCount)
		{
			if (charCount != 0)
			{
				// The offset is in bytes, two per char; 3 chars check byte offsets 4, 2 and 0. The
				// result is a char index, or -1 when empty or not found.
				nuint offset = (nuint)charCount << 1;
				do
				{
					offset -= 2;
					if (*(ushort*)((byte*)buffer + offset) == value)
						return (int)(offset >> 1);
				}
				while (offset != 0);
			}

			return -1;
		}

		/// <summary>
		/// Returns directory information for the specified path string.
		/// </summary>
		/// <param name="path">The path of the file or directory.</param>
		/// <returns>
		/// Directory information for <paramref name="path"/>, or <see langword="null"/> if <paramref name="path"/> is null, effectively empty or has no directory part.
		/// </returns>
		[SkipLocalsInit]
		internal static string GetDirectoryName(string path)
		{
			// When this switch is on, the framework implementation is used instead of the code
			// below.
			if (RuntimeInformationX.UseOriginalForFileX()) return Path.GetDirectoryName(path);
			int length;
			// Returns null for a null or whitespace-only path, or when the offset is negative
			// because there is no directory part.
			return path == null || IsEffectivelyEmpty(path, (uint)path.Length) ||
				(length = GetDirectoryNameOffset(path)) < 0 ? null : NormalizeDirectorySeparators(path[..length]);
		}

		#endregion

		#region DirectoryExists

		/// <summary>
		/// Determines whether the given path refers to an existing directory on disk.
		/// </summary>
		/// <param name="path">The path to test.</param>
		[SkipLocalsInit]
		internal static bool DirectoryExists(string path)
		{
			if (RuntimeInformationX.UseOriginalForFileX()) return Directory.Exists(path);

			bool exists = false;
			try
			{
				// Null or empty input, and any of the exceptions caught below, yield false instead
				// of throwing.
				if (path != null && path.Length != 0) exists = DirectoryExists(GetFullPath(path), out _);
			}
			catch (ArgumentException) { }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return exists;
		}

		#endregion

		#region Exists

		/// <summary>
		/// Returns a value indicating whether the specified path refers to an existing file on disk.
		/// </summary>
		/// <param name="path">The path to test.</param>
		/// <returns>A value indicating whether <paramref name="path"/> refers to an existing file on disk.</returns>
		[SkipLocalsInit]
		internal static bool Exists(string path)
		{
			if (RuntimeInformationX.UseOriginalForFileX()) return File.Exists(path);

			bool exists = false;
			try
			{
				if (path != null && path.Length != 0)
				{
					var fullPath = GetFullPath(path);
					// The length check keeps GetLastCharReference off an empty string. A full path
					// ending in a separator reports false without touching the disk.
					if (fullPath.Length <= 0 || !IsDirectorySeparator(Unsafe.GetLastCharReference(fullPath))) exists = FileExists(fullPath);
				}
			}
			catch (ArgumentException) { }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return exists;
		}

		private static bool FileExists(string fullPath)
		{
			WIN32_FILE_ATTRIBUTE_DATA data = default;
			// FillAttributeInfo returns 0 on success. The Directory bit must be clear here, and
			// DirectoryExists requires it set, so a path never counts as both.
			return FillAttributeInfo(fullPath, ref data, returnErrorOnNotFound: true) == 0 &&
				data.dwFileAttributes != -1 && (data.dwFileAttributes & (int)FileAttributes.Directory) == 0;
		}

		private static bool DirectoryExists(string path, out int lastError)
		{
			WIN32_FILE_ATTRIBUTE_DATA data = default;
			lastError = FillAttributeInfo(path, ref data, returnErrorOnNotFound: true);
			return lastError == 0
				&& data.dwFileAttributes != -1 &&
				(data.dwFileAttributes & (int)FileAttributes.Directory) != 0;
		}

		#endregion

		#region CreateParentDirectory
		/// <summary>
		/// Recursively creates the parent directory using the given file path.
		/// </summary>
		/// <param name="path">The path to recursively create the parent using.</param>
		public static void CreateParentDirectory(string path)
		{
			if (path == null) Throw.ArgumentNullException_path();
			// A path with no directory part, or whose directory already exists, creates nothing.
			if ((path = GetDirectoryName(path)) != null && !DirectoryExists(path)) _CreateDirectory(GetFullPath(path), null);
		}

		internal static void CreateDirectory(string path)
		{
			if (path == null) Throw.ArgumentNullException_path();
			if (path.Length == 0) Throw.ArgumentException_EmptyPath_path();
			_CreateDirectory(GetFullPath(path), null);
		}

		/// <summary>
		/// Creates the specified directory.
		/// </summary>
		private static bool CreateDirectory(string path, ref SECURITY_ATTRIBUTES lpSecurityAttributes) =>
			CreateDirectoryPrivate(EnsureExtendedPrefix(path), ref lpSecurityAttributes);

		#endregion

		#region EnsureExtendedPrefixIfNeeded

		/// <summary>
		/// Paths of 260 or more chars, or ending in a period or space, get the extended prefix.
		/// Null and other paths are returned as is.
		/// </summary>
		internal static string EnsureExtendedPrefixIfNeeded(string path) =>
			path != null && (path.Length >= 260 || EndsWithPeriodOrSpace(path)) ? EnsureExtendedPrefix(path) : path;

		#endregion

		#region PathRoot

		[SkipLocalsInit]
		private static int GetPathRoot(char* buffer, int charCount)
		{
			int rootLength;
			// Whitespace-only input and a non-positive root length both give 0.
			return IsEffectivelyEmpty(buffer, charCount) || (rootLength = GetRootLength(buffer, charCount)) <= 0 ? 0 : rootLength;
		}

		[SkipLocalsInit]
		private static char* GetFileName(char* buffer, int charCount, out int resultLength)
		{
			int root = GetPathRoot(buffer, charCount);
			// Walks back from the end and stops after the last separator or at the root boundary,
			// so root chars are never part of the name. "C:\a\b.txt" yields "b.txt"; "C:foo"
			// yields "foo".
			for (int i = charCount; i != 0; i--)
			{
				if (i <= root || IsDirectorySeparator(buffer[i - 1]))
				{
					resultLength = charCount - i;
					return buffer + i;
				}
			}

			// Reached only when charCount is 0, or the root is 0 and there is no separator, so the
			// whole buffer is the name.
			resultLength = charCount;
			return buffer;
		}

		#endregion

		#region GetExceptionForWin32Error

		internal static Exception GetExceptionForWin32Error(int errorCode, string path = "")
		{
			// Only an empty path selects the path-free messages. A null path still takes the
			// path-bearing text, with nothing in the quotes.
			bool flag = path != null && path.Length == 0;
			switch (errorCode)
			{
				case 2: // ERROR_FILE_NOT_FOUND
					return new FileNotFoundException(flag ? "Unable to find the specified file." : "Could not find file '" + path + "'.", path);
				case 3: // ERROR_PATH_NOT_FOUND
					return new DirectoryNotFoundException(flag ? "Could not find a part of the path." : "Could not find a part of the path '" + path + "'.");
				case 5: // ERROR_ACCESS_DENIED
					return new UnauthorizedAccessException(flag ? "Access to the path is denied." : "Access to the path '" + path + "' is denied.");
				case 32: // ERROR_SHARING_VIOLATION
					return new IOException(flag ? "The process cannot access the file because it is being used by another process." : "The process cannot access the file '" + path + "' because it is being used by another process.", MakeHRFromErrorCode(errorCode));
				case 80: // ERROR_FILE_EXISTS
					// With an empty path this falls through to the generic IOException at the end.
					if (!flag) return new IOException("The file '" + path + "' already exists.", MakeHRFromErrorCode(errorCode));
					break;
				case 183: // ERROR_ALREADY_EXISTS
					if (!flag) return new IOException("Cannot create '" + path + "' because a file or directory with the same name already exists.", MakeHRFromErrorCode(errorCode));
					break;
				case 206: // ERROR_FILENAME_EXCED_RANGE
					return new PathTooLongException(flag ? "The specified file name or path is too long, or a component of the specified path is too long." : "The path '" + path + "' is too long, or a component of the specified path is too long.");
				case 995: // ERROR_OPERATION_ABORTED
					return new OperationCanceledException();
			}

			// Any code not listed above gets the system message text and an HRESULT built from the
			// code.
			return new IOException(flag ? GetMessage(errorCode) : GetMessage(errorCode) + " : '" + path + '\'', MakeHRFromErrorCode(errorCode));
		}

		/// <summary>
		/// Codes with any of the upper 16 bits set pass through unchanged. Others get the Win32
		/// facility, so 5 becomes 0x80070005.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static int MakeHRFromErrorCode(int errorCode) => ((0xFFFFL << 16) & errorCode) != 0L ? errorCode : unchecked((int)0x80070000) | errorCode;

		#endregion

		#region Miscellaneous

		private static string GetAndTrimString(void* buffer, int length)
		{
			if (length != 0)
			{
				// Strips trailing chars at or below ' ', including control chars. "Denied.\r\n"
				// keeps 7 of its 9 chars; an input that is all such chars becomes empty.
				while (((char*)buffer)[length - 1] <= ' ' &&
					(--length) != 0) ;
				return new string((char*)buffer, 0, length);
			}

			return string.Empty;
		}

		[SkipLocalsInit]
		private static bool IsDevice(void* buffer, int length)
		{
			// At least 4 chars are required before the 32-bit packed reads below. They assume
			// little-endian char pairs.
			if (length >= 4)
			{
				var separator = Path.DirectorySeparatorChar;
				var altSeparator = Path.AltDirectorySeparatorChar;
				var chars = (char*)buffer;

				// "\\?\" or "\??\"
				uint num = *(uint*)buffer;
				// Either separator is accepted in the slower check below, and the third char may
				// be '.' or '?'.
				if ((num == 0x005C005Cu || num == 0x003F005Cu) && *(uint*)(chars + 2) == 0x005C003Fu) return true;

				var ch = chars[0];
				if (ch == separator || ch == altSeparator)
				{
					ch = chars[1];
					if (ch == separator || ch == altSeparator)
					{
						ch = chars[2];
						if ('.' == ch || '?' == ch)
						{
							ch = chars[3];
							return ch == separator || ch == altSeparator;
						}
					}
				}
			}

			return false;
		}

		private static bool IsDeviceUNC(void* buffer, int length)
		{
			var chars = (char*)buffer;
			// "\\?\UNC\"
			if (length >= 8 && IsDevice(buffer, length) && IsDirectorySeparator(chars[7]) && *(uint*)(chars + 4) == 0x004E0055u) return chars[6] == 'C';
			return false;
		}

		#endregion

		#region Directory Separators

		/// <summary>
		/// Determines whether the specified path ends in a directory
		/// separator.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns>
		/// <c>true</c> if the specified path ends in a directory separator, otherwise <c>false</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool EndsInDirectorySeparator(string path) =>
			path != null && path.Length != 0 && IsDirectorySeparator(Unsafe.GetLastCharReference(path));

		/// <summary>
		/// Returns a value that indicates whether the specified character is a <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>.
		/// </summary>
		/// <param name="c">The character to be tested.</param>
		/// <returns><c>true</c> if <paramref name="c" /> is a <see cref="Path.DirectorySeparatorChar"/> or <see cref="Path.AltDirectorySeparatorChar"/>; otherwise, <c>false</c>.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsDirectorySeparator(char c) => Path.DirectorySeparatorChar == c || Path.AltDirectorySeparatorChar == c;

		#endregion

		#region Prepending

		private static int PrependDevicePathChars(ref byte* content, ref int pos, ref int capacity, ref char[] arrayToReturnToPool,
			bool isDosUnc, ref byte* buffer, ref int bufferPos, ref int bufferCapacity, ref char[] bufferArrayToReturnToPool)
		{
			// Reserves pos + 7 or pos + 5 chars, which is the prefixed length plus one spare.
			EnsureCapacity(ref buffer, ref bufferCapacity, ref bufferArrayToReturnToPool, (isDosUnc ? 7 : 5) + pos);

			// The output buffer is always rebuilt from its start, so earlier contents are
			// overwritten.
			bufferPos = 0;

			if (isDosUnc)
			{
				// We need to turn a UNC path (\\server\share) into \\?\UNC\server\share.
				// To do that, we
				// 1. Skip the "\\" from the beginning of the path.
				// 2. Prepend the result with \\?\UNC\.
				//
				// That gives us \\?\UNC\, and then we can add all of the previous string after
				// the "\\" in the path.
				Append(ref buffer, ref bufferPos, ref bufferCapacity, ref bufferArrayToReturnToPool, "\\\\?\\UNC\\");

				Append(ref buffer, ref bufferPos, ref bufferCapacity, ref bufferArrayToReturnToPool,
					content + 2 * sizeof(char),
					pos - /* skip "\\" from \\server\share */ 2);
				// Returns the net chars added: 8 for "\\?\UNC\" minus the 2 skipped leading
				// separators. The caller shifts the root length by this value and strips it from
				// the result afterwards.
				return 6;
			}
			else
			{
				Append(ref buffer, ref bufferPos, ref bufferCapacity, ref bufferArrayToReturnToPool, "\\\\?\\");
				Append(ref buffer, ref bufferPos, ref bufferCapacity, ref bufferArrayToReturnToPool, content, pos);
				return 4;
			}
		}

		#endregion

		#region Expanding

		/// <summary>
		/// Swaps out any short file names (8.3 format) for long ones. Will return the input if there are no short file name components.
		/// </summary>
		[SkipLocalsInit]
		private static string TryExpandShortFileName(ref byte* builder, ref int pos, ref int capacity, ref char[] arrayToReturnToPool, string originalPath)
		{
			byte* path = null;
			int pathCapacity = 0, pathPos = 0, rootDifference = 0;

			// The root length is measured before any prefix is added. It is shifted by
			// rootDifference below so it indexes the prefixed buffer.
			int rootLength = GetRootLength(builder, pos); char[] pathPool = null; bool success = false, isDosUnc = false, isDevice = false;

			// Already has the device prepended.
			if (IsDevice(builder, pos))
			{
				Append(ref path, ref pathPos, ref pathCapacity, ref pathPool, builder, pos);

				// isDevice remembers this swap so the '.' can be written back after expansion.
				if (*((char*)builder + 2) == '.') // Convert \\.\ to \\?\
				{
					isDevice = true;
					*((char*)path + 2) = '?';
				}
			}
			else
			{
				if (!IsDevice(builder, pos) &&
					pos >= 2)
					isDosUnc = *(uint*)builder == 0x005C005Cu; // "\\"

				rootDifference = PrependDevicePathChars(ref builder, ref pos, ref capacity, ref arrayToReturnToPool,
					isDosUnc, ref path, ref pathPos, ref pathCapacity, ref pathPool);
			}

			rootLength += rootDifference;
			// lastSeparator starts at the final char. Each failed lookup moves it back one
			// component, and the text after it is reattached on success.
			int originalLength = pathPos;
			int lastSeparator = pathPos - 1;

			while (!success)
			{
				// The final call for GetLongPathName doesn't include the terminating null
				// so we need to ensure there is room before the call
				uint result = unchecked((uint)pathPos);
				if (pathCapacity <= (int)result)
					EnsureCapacity(ref path, ref pathCapacity, ref pathPool, (int)result + 1);

				*((char*)path + result) = '\0';

				// GetLongPathNameW returns 0 on failure, the required size when builder is too
				// small, and otherwise the length written.
				result = GetLongPathNameW(path, builder, capacity);

				// If we cut the path at a separator, set it back
				if (*((char*)path + (uint)lastSeparator) == '\0')
					*((char*)path + (uint)lastSeparator) = '\\';

				if (result == 0)
				{
					// Look to see if we couldn't find the file
					int error = Marshal.GetLastWin32Error();
					if (error != 2 && error != 3)
						// Some other failure, give up
						break;

					// We couldn't find the path at the given index, start looking further back in the string.
					do
					{
						// Moves back to the previous backslash, but never to or before the root.
						--lastSeparator;
					}
					while ((uint)lastSeparator > (uint)rootLength && *((char*)path + (uint)lastSeparator) != '\\');

					// Once only the root remains, no prefix could be resolved, so the loop gives
					// up and the unexpanded path is returned.
					if (lastSeparator == rootLength)
						// Can't expand any further
						break;

					// Cut off at the separator
					*((char*)path + (uint)lastSeparator) = '\0';
				}
				else if ((ulong)capacity < result)
				{
					// We need more capacity to store the full path
					EnsureCapacity(ref builder, ref capacity, ref arrayToReturnToPool, checked((int)result));

					// After growing, the call is repeated. The loop then runs again and takes the
					// success branch if the size now fits.
					GetLongPathNameW(path, builder, capacity);
				}
				else
				{
					// We're done, result will be in builder
					pos = checked((int)result);
					success = true;

					// If original had trailing characters after our current point, copy them over
					if (originalLength - 1 > lastSeparator)
						Append(ref builder, ref pos, ref capacity, ref arrayToReturnToPool,
							(byte*)((char*)path + (uint)lastSeparator),
							pathPos - lastSeparator);
				}
			}

			// On success the expanded path lives in builder, and the prefix restore and strip
			// below apply to it.
			if (success)
			{
				path = builder;
				pathPos = pos;
			}

			if (isDevice)
			{
				// Convert back from \\?\
				*((char*)path + 2) = '.';
			}

			// Writing a separator at index 6 turns "\\?\UNC\srv" into "\\?\UN\\srv", so stripping
			// 6 chars below leaves "\\srv" again.
			if (isDosUnc)
			{
				// Convert back from UNC
				*((char*)path + 6) = '\\';
			}

			// Strip the prefix that was added
			path += rootDifference * sizeof(char);
			pathPos -= rootDifference;

			// Returns the caller's own string instance when nothing changed, so no new string is
			// allocated.
			if (originalPath != null && Equals((char*)path, pathPos, originalPath))
			{
				return originalPath;
			}

			// Because builder will be returned to pool we need to copy the result
			return new string((char*)path, 0, pathPos);
		}

		#endregion

		#region Append

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Append(ref byte* span, ref int pos, ref int cap, ref char[] arr, byte* src, int charCount)
		{
			if (charCount != 0)
			{
				var posInt = pos; int spanPos = charCount + posInt;
				// A zero count is a no-op. Otherwise the buffer grows first and charCount × 2
				// bytes are copied.
				if ((uint)cap < (uint)spanPos) EnsureCapacity(ref span, ref cap, ref arr, spanPos);

				Unsafe.MemoryCopy(src, (char*)span + posInt, (nuint)(uint)charCount << 1);
				pos = spanPos;
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Append(ref byte* span, ref int pos, ref int cap, ref char[] arr, string s)
		{
			var posInt = pos;
			// A single char is written directly when there is room. Everything else goes through
			// AppendSlow.
			if (s.Length == 1 && cap > posInt)
			{
				*((char*)span + posInt) = s[0];
				pos = posInt + 1;
			}
			else AppendSlow(ref span, ref pos, ref cap, ref arr, s);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void Append(ref byte* span, ref int pos, ref int cap, ref char[] arr, char c)
		{
			var posInt = pos;
			if ((uint)cap > (uint)posInt)
			{
				*((char*)span + posInt) = c;
				pos = posInt + 1;
			}
			else GrowAndAppend(ref span, ref pos, ref cap, ref arr, c);
		}

		/// <summary>
		/// Growth is kept out of line so the inlined fast path above stays small.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void GrowAndAppend(ref byte* span, ref int pos, ref int cap, ref char[] arr, char c)
		{
			EnsureCapacity(ref span, ref cap, ref arr, pos + 1);
			Append(ref span, ref pos, ref cap, ref arr, c);
		}

		#endregion

		#region Contains

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		private static bool Contains(char* buffer, char value, uint charCount)
		{
			// Scans backward; an empty buffer never contains the value.
			if (charCount != 0)
			{
				nuint offset = (nuint)charCount << 1;
				do
				{
					offset -= 2;
					if (*(ushort*)((byte*)buffer + offset) == value)
						return true;
				}
				while (offset != 0);
			}

			return false;
		}

		#endregion

		#region Empty

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		public static bool IsEffectivelyEmpty(string path)
		{
			if (path != null)
			{
				// Null and "" return false here, while the pointer overloads report true for zero
				// length. Only non-empty all-whitespace text counts as empty.
				uint count = unchecked((uint)path.Length);
				if (count != 0) return IsEffectivelyEmpty(path, count);
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEffectivelyEmpty(char* buffer, uint charCount) => IsEffectivelyEmpty((byte*)buffer, (nuint)charCount << 1);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEffectivelyEmpty(char* buffer, int charCount) => IsEffectivelyEmpty((byte*)buffer, (nuint)unchecked((uint)charCount) << 1);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEffectivelyEmpty(byte* buffer, nuint byteCount)
		{
			while (byteCount != 0)
				if (!char.IsWhiteSpace(*(char*)(buffer + (byteCount -= 2)))) return false;

			return true;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsExtended(char* buffer, int charCount) =>
			charCount >= 4 &&
			(*(long*)buffer == 0x005C003F005C005CL || *(long*)buffer == 0x005C003F003F005CL);

		#endregion

		#region Norm

		[SkipLocalsInit]
		private static string Normalize(string path)
		{
			// Get the full path
			const ushort MaxPath = 260;
			// Starts with a 260-char stack buffer. If GetFullPathName needs more room it may
			// switch to a pooled array held in resultPool.
			byte* buffer = stackalloc byte[MaxPath * sizeof(char)];
			var position = 0; int capacity = MaxPath;
			char[] resultPool = null;

			GetFullPathName(path, ref buffer, ref position, ref capacity, ref resultPool);

			// A '~' anywhere is the only trigger for the short-name expansion; paths without one
			// skip it.
			if (Contains((char*)buffer, '~', unchecked((uint)position)))
			{
				// Might have a short name, try and expand
				return TryExpandShortFileName(ref buffer, ref position, ref capacity, ref resultPool, path);
			}

			// Try to use original path if we didn't get anything different
			if (!Equals((char*)buffer, position, path))
				path = new string((char*)buffer, 0, position);

			// A pooled array is only returned here, after its contents have been copied into a
			// string.
			if (resultPool != null)
				ArrayPool<char>.Shared.Return(resultPool);

			return path;
		}

		#endregion

		#region RootLength

		[SkipLocalsInit]
		private static int GetRootLength(void* buffer, int length)
		{
			uint pathRoot = 0;
			bool isDevice = IsDevice(buffer, length), isDeviceUNC = false;
			if (isDevice) isDeviceUNC = IsDeviceUNC(buffer, length);

			var chars = (char*)buffer;
			// Device paths other than "\\?\UNC\" skip this branch and take the device-root rule
			// below.
			if ((!isDevice || isDeviceUNC) && length != 0 && IsDirectorySeparator(*chars))
			{
				// UNC or simple rooted path (e.g. "\foo")
				if (isDeviceUNC || length != 1 && IsDirectorySeparator(chars[1]))
				{
					// UNC (\\?\UNC\ or \\), the root includes server\share
					pathRoot = isDeviceUNC ? 8u : 2u;
					uint separatorsToSkip = 2;

					// After the two leading chars, this walks past the server name and one
					// separator, then stops at the next separator. "\\srv\share\x" gives 11, which
					// is "\\srv\share".
					while ((int)pathRoot != length && (!IsDirectorySeparator(chars[pathRoot]) || --separatorsToSkip != 0))
						pathRoot++;
				}
				else
				{
					// Current drive rooted (e.g. "\foo")
					pathRoot = 1;
				}
			}
			else if (isDevice)
			{
				// Device path: the root runs up to and including the next separator
				pathRoot = 4;
				// For a device path the root runs to the next separator and includes it.
				// "\\.\C:\x" stops at index 6, then includes it, giving 7. A separator right at
				// index 4 is not included.
				while (pathRoot < (uint)length && !IsDirectorySeparator(chars[pathRoot]))
					pathRoot++;

				if (pathRoot < (uint)length && pathRoot >= 5 && IsDirectorySeparator(chars[pathRoot]))
					pathRoot++;
			}
			else if (length >= 2 && chars[1] == ':' && (uint)((chars[0] | 0x20) - 'a') <= 'z' - 'a')
			{
				// Drive letter ("C:" or "C:\")
				pathRoot = length <= 2 ? 2u : IsDirectorySeparator(chars[2]) ? 3u : 2u;
			}

			return (int)pathRoot;
		}

		#endregion

		#region OpenHandle

		/// <summary>
		/// Gets a <see cref="SafeHandle" /> object that represents the Win32 handle to the file.
		/// </summary>
		public static SafeFileHandle OpenHandle(string path, FileMode mode = FileMode.Open,
			 FileAccess access = FileAccess.Read, FileShare share = FileShare.Read,
			 FileOptions options = FileOptions.None, long preallocationSize = 0L)
		{
			if (path == null) Throw.ArgumentNullException(ThrowArg.path);

			// The path is made full before _OpenHandle sees it, so relative paths resolve against
			// the current directory.
			return _OpenHandle(GetFullPath(path), mode, access, share, options, preallocationSize);
		}

		/// <summary>
		/// Gets the default file options: sequential scan on Windows platforms, none elsewhere.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static FileOptions GetDefaultFileOptions() =>
			Environment.OSVersion.Platform <= PlatformID.WinCE ? SequentialScan : None;

		[SkipLocalsInit]
		private static SECURITY_ATTRIBUTES GetSecAttrs(FileShare share)
		{
			SECURITY_ATTRIBUTES secAttrs;
			// Only an inheritable share sets nLength and bInheritHandle; otherwise an all-zero
			// struct is returned.
			if ((share & FileShare.Inheritable) != 0)
			{
				secAttrs = new SECURITY_ATTRIBUTES
				{
					nLength = (uint)sizeof(SECURITY_ATTRIBUTES),
					bInheritHandle = 1,
					lpSecurityDescriptor = null,
				};
			}
			else secAttrs = default;

			return secAttrs;
		}

		/// <summary>
		/// The path is already full; the handle is opened by the framework, which applies the same
		/// share, options and preallocation on every platform.
		/// </summary>
		private static SafeFileHandle _OpenHandle(string fullPath, FileMode mode, FileAccess access, FileShare share, FileOptions options, long preallocationSize) =>
			File.OpenHandle(fullPath, mode, access, share, options, preallocationSize);

		#endregion

		#region GetFullPath

		/// <summary>
		/// Returns the absolute path for the specified path string.
		/// </summary>
		/// <param name="path">The file or directory for which to obtain absolute path information.</param>
		public static string GetFullPath(this string path)
		{
			if (RuntimeInformationX.UseOriginalForFileX()) return Path.GetFullPath(path);
			if (path == null) Throw.ArgumentNullException_path();
			if (path.Length == 0) throw Error(3);
			if (path.Contains('\0')) throw Error(2);
			return Normalize(path);
		}

		/// <summary>
		/// Asks the system for the full path; a result above the capacity is the size needed, so
		/// the buffer grows and the call is repeated.
		/// </summary>
		private static void GetFullPathName(string path, ref byte* buffer, ref int position, ref int capacity, ref char[] resultPool)
		{
			uint result;
			while ((result = GetFullPathNameW(path, (uint)capacity, buffer, null)) > (uint)capacity)
				EnsureCapacity(ref buffer, ref capacity, ref resultPool, checked((int)result));
			if (result == 0) throw GetExceptionForWin32Error(Marshal.GetLastWin32Error(), path);
			position = (int)result;
		}

		#endregion

		#region GetFileName

		/// <summary>
		/// Returns the file name and extension of the specified path string: the text after the
		/// last directory separator, or <see langword="null"/> for a null path.
		/// </summary>
		public static string GetFileName(string path)
		{
			if (RuntimeInformationX.UseOriginalForFileX()) return Path.GetFileName(path);
			if (path == null) return null;
			fixed (char* buffer = path)
			{
				char* name = GetFileName(buffer, path.Length, out int length);
				return length == path.Length ? path : new string(name, 0, length);
			}
		}

		#endregion

		#region Directory helpers

		/// <summary>
		/// Creates the directory at fullPath, and first any missing parent. A directory that already
		/// exists is not an error.
		/// </summary>
		private static void _CreateDirectory(string fullPath, SECURITY_ATTRIBUTES* securityAttributes)
		{
			if (RuntimeInformationX.UseOriginalForFileX())
			{
				Directory.CreateDirectory(fullPath);
				return;
			}

			string parent = GetDirectoryName(fullPath);
			if (parent != null && !DirectoryExists(parent)) _CreateDirectory(parent, securityAttributes);

			SECURITY_ATTRIBUTES secAttrs = securityAttributes != null ? *securityAttributes : default;
			if (!CreateDirectory(fullPath, ref secAttrs))
			{
				int error = Marshal.GetLastWin32Error();
				// 183 is ERROR_ALREADY_EXISTS; it is an error only when the name is a file.
				if (error != 183 || !DirectoryExists(fullPath)) throw GetExceptionForWin32Error(error, fullPath);
			}
		}

		/// <summary>
		/// The length of the directory part of path, without trailing separators, or -1 when the
		/// path is only a root.
		/// </summary>
		private static int GetDirectoryNameOffset(string path)
		{
			int rootLength, end = path.Length;
			fixed (char* buffer = path) rootLength = GetRootLength(buffer, end);
			if (end <= rootLength) return -1;
			while (end > rootLength && !IsDirectorySeparator(path[--end])) ;
			// Runs of separators, as in "C:\foo\\bar", are trimmed too.
			while (end > rootLength && IsDirectorySeparator(path[end - 1])) end--;
			return end;
		}

		/// <summary>
		/// Turns every separator into <see cref="Path.DirectorySeparatorChar"/> and collapses runs of
		/// them, except a leading pair, which starts a UNC path.
		/// </summary>
		private static string NormalizeDirectorySeparators(string path)
		{
			if (path.Length == 0) return path;
			var builder = new System.Text.StringBuilder(path.Length);
			int start = 0;
			if (IsDirectorySeparator(path[0]))
			{
				start = 1;
				builder.Append(Path.DirectorySeparatorChar);
			}
			for (int i = start; i < path.Length; i++)
			{
				char c = path[i];
				if (IsDirectorySeparator(c))
				{
					if (i + 1 < path.Length && IsDirectorySeparator(path[i + 1])) continue;
					c = Path.DirectorySeparatorChar;
				}
				builder.Append(c);
			}
			return builder.ToString();
		}

		/// <summary>
		/// Reads the attributes of path. Returns 0 on success, else the Win32 error; a missing file
		/// or directory is success with attributes -1 unless returnErrorOnNotFound is set.
		/// </summary>
		private static int FillAttributeInfo(string path, ref WIN32_FILE_ATTRIBUTE_DATA data, bool returnErrorOnNotFound)
		{
			int errorCode = 0;
			// 1 is SEM_FAILCRITICALERRORS: a missing drive must not raise a system dialog.
			SetThreadErrorMode(1, out uint oldMode);
			try
			{
				if (!GetFileAttributesExPrivate(EnsureExtendedPrefixIfNeeded(path), 0, ref data))
				{
					errorCode = Marshal.GetLastWin32Error();
					if (!returnErrorOnNotFound && (errorCode == 2 || errorCode == 3 || errorCode == 21))
					{
						errorCode = 0;
						data.dwFileAttributes = -1;
					}
				}
			}
			finally
			{
				SetThreadErrorMode(oldMode, out _);
			}
			return errorCode;
		}

		/// <summary>
		/// Adds the extended prefix "\\?\" ("\\?\UNC\" for a UNC path). Relative paths and
		/// paths that already start with a device prefix are returned as is.
		/// </summary>
		private static string EnsureExtendedPrefix(string path)
		{
			fixed (char* buffer = path)
			{
				int length = path.Length;
				bool fullyQualified = length >= 2 && (IsDirectorySeparator(buffer[0])
					? IsDirectorySeparator(buffer[1]) || buffer[1] == '?'
					: length >= 3 && buffer[1] == ':' && IsDirectorySeparator(buffer[2]));
				if (!fullyQualified || IsDevice(buffer, length)) return path;
			}
			return path.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool EndsWithPeriodOrSpace(string path) =>
			path.Length != 0 && (path[^1] == '.' || path[^1] == ' ');

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool IsEffectivelyEmpty(string path, uint charCount)
		{
			fixed (char* buffer = path) return IsEffectivelyEmpty(buffer, charCount);
		}

		/// <summary>
		/// The system's text for a Win32 error code.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static string GetMessage(int errorCode) => Marshal.GetPInvokeErrorMessage(errorCode);

		#endregion

		#region Buffer helpers

		/// <summary>
		/// Grows the char buffer to at least minCapacity, keeping its contents. The new buffer is an
		/// array allocated pinned, so the raw pointer stays valid; it is left in arr for the caller
		/// to hand back to the pool.
		/// </summary>
		private static void EnsureCapacity(ref byte* span, ref int cap, ref char[] arr, int minCapacity)
		{
			if (cap >= minCapacity) return;
			int newCapacity = Math.Max(minCapacity, cap << 1);
			char[] newArr = GC.AllocateArray<char>(newCapacity, pinned: true);
			byte* newSpan = (byte*)Marshal.UnsafeAddrOfPinnedArrayElement(newArr, 0);
			if (span != null && cap != 0) Buffer.MemoryCopy(span, newSpan, (long)newCapacity << 1, (long)cap << 1);
			span = newSpan;
			cap = newCapacity;
			arr = newArr;
		}

		private static void AppendSlow(ref byte* span, ref int pos, ref int cap, ref char[] arr, string s)
		{
			fixed (char* chars = s) Append(ref span, ref pos, ref cap, ref arr, (byte*)chars, s.Length);
		}

		/// <summary>
		/// Whether the first length chars of buffer are exactly s.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bool Equals(char* buffer, int length, string s) => new ReadOnlySpan<char>(buffer, length).SequenceEqual(s);

		#endregion

		#region Interop structs

		[StructLayout(LayoutKind.Sequential)]
		private struct SECURITY_ATTRIBUTES
		{
			public uint nLength;
			public void* lpSecurityDescriptor;
			public int bInheritHandle;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct WIN32_FILE_ATTRIBUTE_DATA
		{
			public int dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WIN32_FIND_DATA
		{
			public uint dwFileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
			public uint nFileSizeHigh;
			public uint nFileSizeLow;
			public uint dwReserved0;
			public uint dwReserved1;
			public fixed char cFileName[260];
			public fixed char cAlternateFileName[14];
		}

		#endregion
	}
}
