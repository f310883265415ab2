/*
 * Provides a synchronous, read-only buffered stream over a Win32 file handle. The constructor
 * validates the handle and arguments and records whether the handle is a seekable disk file or a
 * pipe. It rejects handles opened without synchronous I/O and sets filePos from the OS file
 * pointer. Read validates its arguments, pins the array and hands a pointer to ReadSpan, while
 * VerifyOSHandlePosition drops buffered data when the OS pointer has moved. Errors are raised
 * through Error, which turns a small code into an exception, and Dispose releases the handle and
 * returns the pooled buffer.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32.SafeHandles;

namespace ObmeLia.ILSupport {
	/// <summary>
	/// Same as <see cref="FileStream"/> except we don't support async access
	/// and only support reading.
	/// </summary>
	unsafe partial struct ILFileStream : IDisposable {
		bool closed;
		/// <summary>
		/// Null until GetBuffer first rents it with bufferLength as the requested size.
		/// </summary>
		byte[] buffer;
		int bufferLength;
		readonly SafeFileHandle handle;
		readonly FileAccess access;
		internal readonly string FileName;
		// Record both the file pointer position & read buffer contents.
		int readPos;
		int readLength;
		// Remember the file pointer position on disk.  We use this to know
		// when our cursor position is out of sync with our our saved state.
		long filePos;
		/// <summary>
		/// True only when GetFileType reports a disk file; Length and the position checks depend on
		/// it.
		/// </summary>
		bool canSeek;
		bool isPipe;

		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern bool GetFileInformationByHandleEx(SafeFileHandle hFile, uint FileInformationClass, out FILE_STANDARD_INFO lpFileInformation, uint dwBufferSize);

		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern int GetFileType(SafeHandle hFile);

		[DllImport("ntdll.dll", ExactSpelling = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern int NtQueryInformationFile(SafeFileHandle FileHandle, out IO_STATUS_BLOCK IoStatusBlock, out uint FileInformation, uint Length, uint FileInformationClass);

		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		static extern bool SetFilePointerEx(SafeFileHandle hFile, long liDistanceToMove, out long lpNewFilePointer, uint dwMoveMethod);

		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[SecuritySafeCritical]
		static extern unsafe bool ReadFile(SafeHandle handle, byte* dst, int numBytesToRead, out int numBytesRead, void* mustBeZero);

		[StructLayout(LayoutKind.Sequential)]
		struct IO_STATUS_BLOCK {
			[SecuritySafeCritical]
			private void* Status;
			[SecuritySafeCritical]
			private void* Information;
		}

		/// <summary>
		/// Maps the codes used by the constructor, Length and ValidateReadWriteArgs to exceptions.
		/// Codes 2 and 12 yield the same exception, and 5 and 9 the same message. Any code above 12
		/// becomes a negative-argument error that names offset for 13 and count otherwise.
		/// </summary>
		static Exception Error(byte code) {
			switch (code) {
			case 0:	return new ArgumentException("Invalid handle.", "handle");
			case 1:	return new ArgumentOutOfRangeException("bufferSize", "Positive number required.");
			case 2:	return new ObjectDisposedException(null, "Cannot access a closed file.");
			case 3:	return new NotSupportedException("Stream does not support seeking.");
			case 4:	return FileX.GetExceptionForWin32Error((int)Errors.ERROR_INVALID_HANDLE, string.Empty);
			case 5:	return new ArgumentException("Handle does not support synchronous operations. The parameters to the FileStream constructor may need to be changed to indicate that the handle was opened asynchronously (that is, it was opened explicitly for overlapped I/O).", "handle");
			case 6:	return new IOException("IO operation will not work. Most likely the file will become too long or the handle was not opened to support synchronous IO operations.");
			case 7:	return new IOException("The OS handle's position is not what FileStream expected. Do not use a handle simultaneously in one FileStream and in Win32 code or another FileStream. This may cause data loss.");
			case 8:	return new NotSupportedException("Stream does not support reading.");
			case 9:	return new ArgumentException("Handle does not support synchronous operations. The parameters to the FileStream constructor may need to be changed to indicate that the handle was opened asynchronously (that is, it was opened explicitly for overlapped I/O).", "handle");
			case 10:return new ArgumentNullException("array", "Buffer cannot be null.");
			case 11:return new ArgumentException("Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.");
			case 12:return new ObjectDisposedException(null, "Cannot access a closed file.");
			default:return new ArgumentOutOfRangeException(code == 13 ? "offset" : "count", "Non-negative number required.");
			}
		}

		public ILFileStream(SafeFileHandle handle, string fileName, FileAccess access, int bufferSize) {
			byte error;

			if (handle.IsInvalid) {
				error = 0;
				goto ThrowError;
			}
			// Read=1, Write=2 and ReadWrite=3 are valid. Subtracting Read and comparing unsigned
			// turns 0 into a huge value, so one test rejects values below and above the range; for
			// example access 0 gives (uint)-1 > 2.
			if ((uint)(access - FileAccess.Read) > (FileAccess.ReadWrite - FileAccess.Read)) {
				Throw.ArgumentOutOfRangeException_Enum("access", access);
			}
			if (bufferSize <= 0) {
				error = 1;
				goto ThrowError;
			}
			if (handle.IsClosed) {
				error = 2;
				goto ThrowError;
			}

			closed = false;
			buffer = null;
			filePos = 0L;
			readPos = readLength = 0;
			this.FileName = fileName;
			bufferLength = bufferSize;

			// Disk handles set canSeek and pipe handles set isPipe; any other file type leaves
			// both false.
			int filetype = GetFileType(handle);
			canSeek = filetype == 1;
			isPipe = filetype == 3;

			uint info;
			IO_STATUS_BLOCK status;
			// Queries the handle's mode flags into a 4-byte value. An invalid-handle status is
			// fatal, while any other non-zero status skips the synchronous check below.
			int errorCode = NtQueryInformationFile(handle, out status, out info, 4, 0x10);
			if ((int)Errors.STATUS_INVALID_HANDLE == errorCode) {
				error = 4;
				goto ThrowError;
			}
			const uint FILE_SYNCHRONOUS_IO_ALERT_MASK = 0x00000010;
			const uint FILE_SYNCHRONOUS_IO_NONALERT_MASK = 0x00000020;
			// Requires at least one of the two synchronous-I/O flags, so a handle opened for
			// overlapped I/O fails here with code 5.
			if (errorCode == 0 && (info & (FILE_SYNCHRONOUS_IO_ALERT_MASK | FILE_SYNCHRONOUS_IO_NONALERT_MASK)) == 0) {
				error = 5;
				goto ThrowError;
			}

			if (canSeek) {
				// Reset this in case handle was previously used.
				long r;
				// Moving by 0 from the current position reads the OS pointer without changing it,
				// so filePos starts wherever the handle already is.
				bool success = SetFilePointerEx(handle, 0, out r, (uint)SeekOrigin.Current);
				if (!success) {
					throw FileX.GetExceptionForWin32Error(Marshal.GetLastWin32Error(), fileName);
				}
				filePos = r;
			}

			this.access = access;
			this.handle = handle;
			return;

ThrowError:
			throw Error(error);
		}

		public long Length {
			[SecuritySafeCritical]
			get {
				// A closed handle fails with code 2 and a non-seekable one with code 3 before the
				// OS is queried; the length is the EndOfFile of the returned file information.
				if (handle.IsClosed) throw Error(2);
				if (!canSeek) throw Error(3);
				FILE_STANDARD_INFO r;
				if (GetFileInformationByHandleEx(handle, 1, out r, 28)) {
					return r.EndOfFile;
				}
				throw FileX.GetExceptionForWin32Error(Marshal.GetLastWin32Error(), FileName);
			}
		}
		public bool Closed() {
			// A default ILFileStream has a null handle, so it reports closed without the handle
			// being dereferenced.
			return closed || handle == null || handle.IsClosed;
		}

		void ValidateReadWriteArgs(byte[] array, int offset, int count) {
			byte error;

			if (array == null) {
				error = 10;
				goto ThrowError;
			}
			// OR-ing the two keeps the sign bit if either one is negative, so a single test
			// catches both, and offset is reported first. Example: offset 0 and count -3 give code
			// 14 (count).
			if ((offset | count) < 0) {
				error = offset < 0 ? (byte)13 : (byte)14;
				goto ThrowError;
			}
			// Subtracting avoids overflowing offset + count. Example: length 10, offset 4, count 7
			// gives 6 < 7, so code 11 is raised.
			if (array.Length - offset < count) {
				error = 11;
				goto ThrowError;
			}
			// Argument errors are checked before the closed state, so they are reported even on a
			// closed stream.
			if (Closed()) {
				error = 12;
				goto ThrowError;
			}
			return;

ThrowError:
			throw Error(error);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		byte[] GetBuffer() {
			// Rents on first use and caches the array, so every later call reuses it until Dispose
			// returns it.
			return buffer ?? (buffer = Buffers.ArrayPool<byte>.SharedRent(bufferLength));
		}
		[SecuritySafeCritical]
		public int Read([In, Out] byte[] array, int offset, int count) {
		    ValidateReadWriteArgs(array, offset, count);
			// Pinning stops the array from moving while ReadSpan writes through the raw pointer,
			// which starts offset bytes into the array.
			fixed(byte* ptr = &array[0]) {
				return ReadSpan(ptr + offset, count);
			}
		}
		/// <summary>
		/// The OS pointer moves if other code uses the handle. When it no longer matches the cached
		/// filePos, the buffered bytes belong to the old position and are dropped by zeroing
		/// readPos and readLength. Example: cached 4096 and OS 8192 means the buffer is discarded.
		/// Non-seekable handles skip the check.
		/// </summary>
		void VerifyOSHandlePosition() {
			if (canSeek) {
				long oldPos = filePos;
				long pos;
				bool success = SetFilePointerEx(handle, 0, out pos, (uint)SeekOrigin.Current);
				if (!success) {
					throw FileX.GetExceptionForWin32Error(Marshal.GetLastWin32Error(), FileName);
				}
				filePos = pos;
				if (oldPos != pos) {
					readPos = 0;
					readLength = 0;
				}
			}
		}
		public void Dispose() {
			// The handle is disposed first, then the rented buffer goes back to the pool.
			handle.Dispose();
			Buffers.ArrayPool<byte>.SharedReturn(buffer);
		}
	}
}
