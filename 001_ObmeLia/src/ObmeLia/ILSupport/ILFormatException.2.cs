/*
 * IOException that can carry a source Position and a file name. The two constructors that take a
 * position build their text through GetMessage from an optional message, the position and the file
 * name. The message-only constructor leaves Position at its default and FileName null.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport {
	partial class ILFormatException : IOException {
		readonly string fileName;
		readonly Position position;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ILFormatException(string message) : base(message) {
		}
		public ILFormatException(Position position, string fileName) : base(GetMessage(null, position, fileName)) {
			this.position = position;
			this.fileName = fileName;
		}
		public ILFormatException(string message, Position position, string fileName) : base(GetMessage(message, position, fileName)) {
			this.position = position;
			this.fileName = fileName;
		}
		public Position Position {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return position; }
		}
		public string FileName {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return fileName; }
		}
	}
}
