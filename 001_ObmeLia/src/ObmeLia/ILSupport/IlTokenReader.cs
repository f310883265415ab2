using ObmeLia.Memory;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Text;
namespace ObmeLia.ILSupport
{
	using static ErrorMessages;
	using static Math;
	using static ObmeLia.ILSupport.FormatFlags;
	using static Throw;
	using Index = System.Index;
	using SplitList = List<(String Label, String Value)>;
	using static ObmeLia.ILSupport.CharFuncs;

	public partial struct IlTokenReader : IDisposable
	{
		/// <summary>
		/// The reader is a mutable struct whose helpers take it by ref, so copying it forks the
		/// buffer positions and both copies share the same stream.
		/// </summary>
		FileStream stream;
		bool closed;
		private Encoding encoding;
		private Decoder decoder;
		private Byte[] byteBuffer;
		private Char[] charBuffer;
		private Byte[] preamble;
		private Int32 charPos;
		private Int32 charLen;
		private Int32 byteLen;
		private Int32 bytePos;
		private Boolean detectEncoding;
		private Boolean checkPreamble;
		private Boolean blocked;
		readonly String fileName;
		private Boolean nextIsNonCommentSolidus;
		private Position pos = default;
		private Position nextCharPos = default;
		private Char? nextChar;
		private PrevPos prevPos = default;
		/// <summary>
		/// Returned in place of a character when nothing could be read; negative so it never
		/// collides with a UTF-16 code unit, which is always 0 to 65535.
		/// </summary>
		public const Int16 NoCharReadResult = -1;
		/// <summary>
		/// Second sentinel, kept distinct from NoCharReadResult and from every UTF-16 code unit.
		/// </summary>
		public const Int16 CharsEqualResult = -2;
		private UInt64 preprocessorScopeCount;
		private readonly HashSet<String> definedPreprocessors;
		private ListBuilder<Byte> blob;
		public readonly String FileName
		{
			get
			{
				// Reading the name of a closed reader throws instead of returning a stale name.
				if (IsClosed()) Throw.ObjectDisposedException_IlTokenReaderClosed();
				// An explicit file name takes priority; the stream's own name is only the
				// fallback.
				if (fileName is not null) return fileName;
				return stream.Name;
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		public readonly Boolean IsClosed()
		{
			// A reader counts as closed if it was marked closed, never got a stream, or its handle
			// is gone or closed, so a handle closed elsewhere is also caught.
			return closed || stream is null || stream.SafeFileHandle is not { IsClosed: false };
		}
		public readonly Position Position
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => PositionRef;
		}
		/// <summary>
		/// Refills charBuffer from the stream and returns the number of decoded chars now
		/// available, with charPos reset to 0. A return of 0 means the stream is exhausted.
		/// </summary>
		[SkipLocalsInit]
		private static Int32 ReadBuffer(ref IlTokenReader @this)
		{
			Int32 result;
			ref Int32 charLen = ref @this.charLen;
			ref Int32 byteLen = ref @this.byteLen;
			ref Int32 bytePos = ref @this.bytePos;
			// Decoded chars are rebuilt from the start of the buffer on every refill, so callers
			// must not hold indices from before the call.
			charLen = 0;
			@this.charPos = 0;
			ref Byte[] byteBuffer = ref @this.byteBuffer;
			ref Char[] charBuffer = ref @this.charBuffer;
			ref FileStream stream = ref @this.stream;
			ref Decoder decoder = ref @this.decoder;
			ref Boolean checkPreamble = ref @this.checkPreamble;
			ref Boolean blocked = ref @this.blocked;
			ref Boolean detectEncoding = ref @this.detectEncoding;

			Read:
			if (!checkPreamble) byteLen = 0;
			if (checkPreamble)
			{
				// Fills only the room left in the 2048-byte buffer, e.g. with 3 bytes held at
				// bytePos, at most 2045 more are read.
				if ((result = stream.Read(byteBuffer, bytePos, 2048 - bytePos)) is not 0)
				{
					byteLen = byteLen + result;
					goto ReadComplete;
				}
				// At end of stream with no held bytes there is nothing to decode.
				if (byteLen < 1) goto End;
				// At end of stream the held bytes are decoded as they are, and the byte counters
				// are cleared so they are not decoded a second time.
				charLen = charLen + decoder.GetChars(byteBuffer, 0, byteLen, charBuffer, charLen);
				bytePos = byteLen = 0;
				goto End;
			}
			// The buffer is 2048 bytes; a read of 0 bytes means end of stream.
			byteLen = result = stream.Read(byteBuffer, 0, 2048);
			if (result is 0) goto End;
		ReadComplete:
			blocked = (UInt32)byteLen < 2048u;
			// Bytes are decoded only once they are known not to be part of a preamble.
			if (!IsPreamble(ref @this))
			{
				// Detection needs at least 2 bytes; byteLen >>> 1 is zero only for 0 or 1 byte.
				if (detectEncoding && byteLen >>> 1 is not 0) DetectEncoding(ref @this);
				charLen = charLen + decoder.GetChars(byteBuffer, 0, byteLen, charBuffer, charLen);
			}
			// A read can yield no chars, for example when it holds only preamble bytes or part of
			// a multibyte sequence, so reading repeats until chars arrive or the stream ends.
			if (charLen is 0) goto Read;
		End:
			return charLen;
		}
		/// <summary>
		/// Counts up one scope. Instead of wrapping from UInt64.MaxValue to 0 it reports an
		/// overflow, so the count never silently resets.
		/// </summary>
		[SkipLocalsInit]
		private static void Increment(ref UInt64 src)
		{
			UInt64 nextValue = src + 1UL;
			if (nextValue is not 0)
			{
				src = nextValue;
				return;
			}
			// Only reached on wraparound; the argument marks the overflow as an increment.
			OverflowException_Scope(true);
		}
		/// <summary>
		/// Counts down one scope. Going below 0 is reported instead of wrapping to UInt64.MaxValue,
		/// so an unmatched closing scope is caught.
		/// </summary>
		[SkipLocalsInit]
		private static void Decrement(ref UInt64 src)
		{
			UInt64 srcCopy = src;
			if (srcCopy is not 0)
			{
				src = srcCopy - 1;
				return;
			}
			// Only reached when the count is already 0; the argument marks the underflow as a
			// decrement.
			OverflowException_Scope(false);
		}
		/// <summary>
		/// Skips the rest of the line and then any comments and whitespace that follow. A result of
		/// -1 ends processing at once; other results are bit flags from SkipLine and SkipComment.
		/// With noSkipWhite set, whitespace after a comment is left in the buffer.
		/// </summary>
		[SkipLocalsInit]
		private static unsafe SByte SkipLineAndCommentsOnLine(ref IlTokenReader @this, Boolean noSkipWhite = false)
		{
			Position p;
			ref Int32 charPos = ref @this.charPos;
			ref Int32 charLen = ref @this.charLen;
			ref Char[] charBuffer = ref @this.charBuffer;
			ref Position pos = ref @this.pos;
			ref Boolean nextIsNonCommentSolidus = ref @this.nextIsNonCommentSolidus;
			SByte result;
		Start:
			result = SkipLine(ref @this, true);
			if (result is -1) goto ReturnResult;
			// Comment skipping only runs when SkipLine sets bit 8.
			if ((result & 8) is 0) goto ReturnResult;
		StartSkipComment:
			result = SkipComment(ref @this, &p);
			// A solidus that does not start a comment must stay for the caller, so scanning stops
			// there.
			if ((result is -1) | nextIsNonCommentSolidus) goto ReturnResult;
			if ((result & (1 | 2)) is not 0) goto ReturnResult;
			// With bit 4 set, scanning stops when the comment ended on a different line than the
			// current position, so the next line is not consumed.
			if ((result & 4) is not 0 && !pos.LineEquals(in p)) goto ReturnResult;
			Int32 element = charPos;
			// The unsigned compare also treats a negative index as past the end, so the buffer is
			// refilled before it is read.
			if ((UInt32)charLen <= (UInt32)element)
			{
				if (ReadBuffer(ref @this) is 0)
				{
					goto ReturnResult;
				}
				element = charPos;
			}
			// search skip whites after comments only for comments and not solidus
			Char ch = charBuffer.GetRef(element);
			goto SkipAndReturn;
		Solidus:
			result = SkipComment(ref @this, &p, noSkipWhite ? (Byte)1 : (Byte)0);
			if ((result is -1) | nextIsNonCommentSolidus) goto ReturnResult;
			element = charPos;
			if ((UInt32)charLen <= (UInt32)element)
			{
				if (ReadBuffer(ref @this) is 0)
				{
					goto ReturnResult;
				}
				element = charPos;
			}
			// search skip whites after comments only for comments and not solidus
			ch = charBuffer.GetRef(element);
		SkipAndReturn:
			if (ch is SolidusAsLiteral && (result & 6) is not 0 || !(noSkipWhite) && Char.IsWhiteSpace(ch)) goto Solidus;
		ReturnResult:
			return result; // may return unexpected results, like the file is modified while it is parsed
		}
		/// <summary>
		/// Drops all buffered bytes and chars. A fresh decoder is created so partial multibyte
		/// state from the dropped bytes cannot combine with the next read.
		/// </summary>
		public void DiscardBufferedData()
		{
			byteLen = 0;
			charLen = 0;
			charPos = 0;
			if (encoding is not null) decoder = encoding.GetDecoder();
			blocked = false;
		}
		/// <summary>
		/// Tests whether the chars after charPos spell the given word and the word ends there.
		/// wordChars holds UTF-16 units and byteCount is in bytes, so a 3-letter word needs
		/// byteCount 6. On return the reader's charPos is left at the last char examined, whether
		/// or not it matched.
		/// </summary>
		[SkipLocalsInit]
		private static unsafe Boolean ReadFloatWord(ref IlTokenReader @this, Int32 charPos, void* wordChars, UInt64 byteCount, Boolean ignoreCase = true)
		{
			ref Char[] charBuffer = ref @this.charBuffer;
			Char c, w;
			Int32 count;
			ref Int32 thisCharPos = ref @this.charPos;
			ref Int32 charLen = ref @this.charLen;
			count = charLen;
			// i steps by 2 bytes, one UTF-16 unit per step.
			for (UInt64 i = 0; i != byteCount; i = i + 2)
			{
				// charPos is advanced before each read, so the caller passes the index of the char
				// just before the word.
				if ((charPos = charPos + 1) == count)
				{
					if (ReadBuffer(ref @this) is 0) goto ReturnFalse;
					charPos = thisCharPos;
					count = charLen;
				}
				c = charBuffer.GetRef(charPos);
				w = (Char)(*(UInt16*)((Byte*)wordChars + i));
				if (ignoreCase)
				{
					// OR with 32 maps 'A'..'Z' onto 'a'..'z'; the unsigned compare keeps only
					// results in 97..122. For example 'N' (78) becomes 110 and matches a word char
					// 'n' or 'N'.
					Int32 t = c | 32;
					if ((UInt32)(t - 97) <= 25)
					{
						if ((w | 32) != t) goto ReturnFalse;
						continue;
					}
				}
				// Chars that are not letters always need an exact match, even with ignoreCase set.
				if (c != w) goto ReturnFalse;
			}
			if ((charPos = charPos + 1) == count)
			{
				if (ReadBuffer(ref @this) is 0) goto AssignAndReturnTrue;
				charPos = thisCharPos;
			}
			// A match counts only when the next char cannot continue a word, so a word followed
			// directly by more word chars is rejected.
			if (!Sym.IsValidContinuingWordChar(charBuffer.GetRef(charPos))) goto AssignAndReturnTrue;
		ReturnFalse:
			thisCharPos = charPos;
			return false;
		AssignAndReturnTrue:
			thisCharPos = charPos;
			return true;
		}
		/// <summary>
		/// Opens fileName for reading; the encoding is UTF-8 unless a byte order mark names another.
		/// </summary>
		/// <param name="fileName">The IL assembly source file to read.</param>
		public IlTokenReader(string? fileName)
		{
			stream = new FileStream(fileName!, FileMode.Open, FileAccess.Read, FileShare.Read, 1, FileOptions.SequentialScan);
			this.fileName = fileName!;
			encoding = new UTF8Encoding(true);
			decoder = encoding.GetDecoder();
			preamble = encoding.GetPreamble();
			byteBuffer = new Byte[2048];
			charBuffer = new Char[encoding.GetMaxCharCount(2048)];
			detectEncoding = checkPreamble = true;
			definedPreprocessors = new HashSet<String>();
		}
		public void Dispose()
		{
			closed = true;
			stream?.Dispose();
			blob.Dispose();
		}
		/// <summary>
		/// The position of the next char: that of a pending solidus, or else that of the char at
		/// charPos.
		/// </summary>
		[UnscopedRef]
		public readonly ref readonly Position PositionRef
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get => ref nextChar is null ? ref pos : ref nextCharPos;
		}
		/// <summary>
		/// While the first bytes are compared with the encoding's preamble, returns true and keeps
		/// them; a full match drops them, a mismatch ends the check.
		/// </summary>
		private static Boolean IsPreamble(ref IlTokenReader @this)
		{
			if (!@this.checkPreamble) return false;
			Byte[] preamble = @this.preamble;
			ref Int32 bytePos = ref @this.bytePos;
			for (Int32 len = Min(@this.byteLen, preamble.Length); bytePos < len; bytePos++)
			{
				if (@this.byteBuffer[bytePos] != preamble[bytePos])
				{
					bytePos = 0;
					return @this.checkPreamble = false;
				}
			}
			if (bytePos == preamble.Length)
			{
				CompressBuffer(ref @this, bytePos);
				bytePos = 0;
				@this.detectEncoding = @this.checkPreamble = false;
			}
			return @this.checkPreamble;
		}
		/// <summary>
		/// Switches the encoding to the one a UTF-16 or UTF-32 byte order mark names and drops the
		/// mark; with no mark the encoding stays.
		/// </summary>
		private static void DetectEncoding(ref IlTokenReader @this)
		{
			Byte[] b = @this.byteBuffer;
			Int32 len = @this.byteLen, markLen;
			@this.detectEncoding = false;
			if (b[0] == 0xFE && b[1] == 0xFF) (@this.encoding, markLen) = (new UnicodeEncoding(true, true), 2);
			else if (b[0] == 0xFF && b[1] == 0xFE)
			{
				if (len < 4 || b[2] != 0 || b[3] != 0) (@this.encoding, markLen) = (new UnicodeEncoding(false, true), 2);
				else (@this.encoding, markLen) = (new UTF32Encoding(false, true), 4);
			}
			else if (len >= 4 && b[0] == 0 && b[1] == 0 && b[2] == 0xFE && b[3] == 0xFF) (@this.encoding, markLen) = (new UTF32Encoding(true, true), 4);
			else return;
			CompressBuffer(ref @this, markLen);
			@this.decoder = @this.encoding.GetDecoder();
			@this.charBuffer = new Char[Max(@this.charBuffer.Length, @this.encoding.GetMaxCharCount(b.Length))];
		}
		private static void CompressBuffer(ref IlTokenReader @this, Int32 count)
		{
			Buffer.BlockCopy(@this.byteBuffer, count, @this.byteBuffer, 0, @this.byteLen - count);
			@this.byteLen -= count;
		}
		/// <summary>
		/// The next char without consuming it, or -1 at the end of the file. A pending solidus
		/// comes first.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Int32 PeekChar(ref IlTokenReader @this)
		{
			if (@this.nextChar is Char c) return c;
			if ((UInt32)@this.charLen <= (UInt32)@this.charPos)
			{
				if (@this.IsClosed()) Throw.ObjectDisposedException_IlTokenReaderClosed();
				if (ReadBuffer(ref @this) is 0) return NoCharReadResult;
			}
			return @this.charBuffer[@this.charPos];
		}
		/// <summary>
		/// Consumes the char PeekChar returned; a line feed starts a new line. The position already
		/// stands past a pending solidus.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void MoveNextChar(ref IlTokenReader @this)
		{
			if (@this.nextChar is not null)
			{
				@this.nextChar = null;
				@this.nextIsNonCommentSolidus = false;
			}
			else if (@this.charBuffer[@this.charPos++] is '\n') @this.pos.IncrementLine();
			else @this.pos.IncrementColumn();
		}
		/// <summary>
		/// Consumes the rest of the line through its line feed and returns 0, or -1 when the file
		/// ends first. With stopAtSolidus, stops before a '/' that may begin a comment and returns 8.
		/// </summary>
		private static SByte SkipLine(ref IlTokenReader @this, Boolean stopAtSolidus)
		{
			Int32 c;
			while ((c = PeekChar(ref @this)) is not NoCharReadResult)
			{
				if (stopAtSolidus && c is SolidusAsLiteral && @this.nextChar is null) return 8;
				MoveNextChar(ref @this);
				if (c is '\n') return 0;
			}
			return -1;
		}
		/// <summary>
		/// Skips whitespace (unless noSkipWhite is 1) and then one comment, whose start goes to
		/// start. Returns -1 at the end of the file, 1 for a line comment (its line feed consumed),
		/// 2 for a line comment ended by the end of the file, 4 for a block comment and 0 for no
		/// comment; a '/' that begins none stays pending with nextIsNonCommentSolidus set.
		/// </summary>
		private static unsafe SByte SkipComment(ref IlTokenReader @this, Position* start, Byte noSkipWhite = 0)
		{
			Int32 c;
			while ((c = PeekChar(ref @this)) is not NoCharReadResult && noSkipWhite is 0 && @this.nextChar is null && Char.IsWhiteSpace((Char)c))
				MoveNextChar(ref @this);
			if (c is NoCharReadResult) return -1;
			if (c is not SolidusAsLiteral || @this.nextChar is not null) return 0;
			*start = @this.pos;
			MoveNextChar(ref @this);
			switch (PeekChar(ref @this))
			{
				case SolidusAsLiteral:
					return SkipLine(ref @this, false) is -1 ? (SByte)2 : (SByte)1;
				case '*':
					MoveNextChar(ref @this);
					for (Int32 last = 0; (c = PeekChar(ref @this)) is not NoCharReadResult; last = c)
					{
						MoveNextChar(ref @this);
						if (c is SolidusAsLiteral && last is '*') return 4;
					}
					throw new IlFormatException(UnclosedComment, *start, @this.FileName);
				default:
					@this.nextChar = SolidusAsLiteral;
					@this.nextCharPos = *start;
					@this.nextIsNonCommentSolidus = true;
					return 0;
			}
		}
		/// <summary>
		/// Skips whitespace, comments and preprocessor directives with the lines they exclude, and
		/// returns the next char without consuming it, or -1 at the end of the file.
		/// </summary>
		[SkipLocalsInit]
		private static unsafe Int32 SkipWhite(ref IlTokenReader @this)
		{
			Position p;
			Int32 c;
			while ((c = PeekChar(ref @this)) is not NoCharReadResult && @this.nextChar is null)
			{
				if (Char.IsWhiteSpace((Char)c)) MoveNextChar(ref @this);
				else if (c is SolidusAsLiteral) SkipComment(ref @this, &p, 1);
				else if (c is '#') ReadPreprocessorDirective(ref @this);
				else break;
			}
			return c;
		}
		/// <summary>
		/// Reads a directive starting at '#': #define and #undef add and remove a name, #ifdef and
		/// #ifndef open a scope whose lines are skipped unless the name is (or is not) defined,
		/// #else skips to the end of the scope that was taken and #endif closes it. The rest of
		/// the directive's line is skipped.
		/// </summary>
		[SkipLocalsInit]
		private static void ReadPreprocessorDirective(ref IlTokenReader @this)
		{
			Position start = @this.pos;
			MoveNextChar(ref @this);
			String? directive = ReadWordHelper(ref @this, out _, out Boolean isSpan);
			switch (isSpan ? null : directive)
			{
				case "define":
					@this.definedPreprocessors.Add(ReadPreprocessorName(ref @this));
					break;
				case "undef":
					@this.definedPreprocessors.Remove(ReadPreprocessorName(ref @this));
					break;
				case "ifdef":
				case "ifndef":
					Increment(ref @this.preprocessorScopeCount);
					Boolean take = @this.definedPreprocessors.Contains(ReadPreprocessorName(ref @this)) == (directive is "ifdef");
					SkipLineAndCommentsOnLine(ref @this);
					if (!take) SkipPreprocessorScope(ref @this, true, in start);
					return;
				case "else":
					if (@this.preprocessorScopeCount is 0) OverflowException_Scope(false);
					SkipLineAndCommentsOnLine(ref @this);
					SkipPreprocessorScope(ref @this, false, in start);
					return;
				case "endif":
					Decrement(ref @this.preprocessorScopeCount);
					break;
				default:
					throw new IlFormatException(UnknownPreprocessorDirective, start, @this.FileName);
			}
			SkipLineAndCommentsOnLine(ref @this);
		}
		/// <summary>
		/// Reads the name after a directive, on the directive's own line.
		/// </summary>
		private static String ReadPreprocessorName(ref IlTokenReader @this)
		{
			Int32 c;
			while ((c = PeekChar(ref @this)) is ' ' or '\t') MoveNextChar(ref @this);
			String? name = ReadWordHelper(ref @this, out Position position, out Boolean isSpan);
			if (name is null || name.Length is 0 && !isSpan) throw new IlFormatException(PreprocessorNameExpected, position, @this.FileName);
			return name;
		}
		/// <summary>
		/// Skips the lines of a branch not taken, through the #endif that closes it or, when
		/// elseEnds, through an #else of the same scope. Nested scopes are skipped whole.
		/// </summary>
		[SkipLocalsInit]
		private static unsafe void SkipPreprocessorScope(ref IlTokenReader @this, Boolean elseEnds, in Position start)
		{
			Position p;
			Int32 c;
			UInt64 depth = 0;
			while ((c = PeekChar(ref @this)) is not NoCharReadResult)
			{
				if (c is SolidusAsLiteral && @this.nextChar is null)
				{
					SkipComment(ref @this, &p, 1);
					continue;
				}
				MoveNextChar(ref @this);
				if (c is not '#') continue;
				switch (ReadWordHelper(ref @this, out _, out _))
				{
					case "ifdef":
					case "ifndef":
						depth++;
						break;
					case "else" when depth is 0 && elseEnds:
						SkipLineAndCommentsOnLine(ref @this);
						return;
					case "endif" when depth is not 0:
						depth--;
						break;
					case "endif":
						Decrement(ref @this.preprocessorScopeCount);
						SkipLineAndCommentsOnLine(ref @this);
						return;
				}
			}
			throw new IlFormatException(UnclosedPreprocessorScope, start, @this.FileName);
		}
		/// <summary>
		/// Reads a word at the read position without skipping anything first: null at the end of
		/// the file, a quoted name (isSpan) when a single quote follows, and an empty string,
		/// consuming nothing, when no word starts there.
		/// </summary>
		private static unsafe String? ReadWordHelper(ref IlTokenReader @this, out Position position, out Boolean isSpan)
		{
			isSpan = false;
			position = @this.PositionRef;
			Int32 c = PeekChar(ref @this);
			if (c is NoCharReadResult) return null;
			if (@this.nextChar is not null) return String.Empty;
			if (c is '\'')
			{
				isSpan = true;
				return ReadQuoted(ref @this, '\'');
			}
			return Sym.IsValidStartingWordChar((Char)c) ? ReadWhile(ref @this, &Sym.IsValidContinuingWordChar) : String.Empty;
		}
		/// <summary>
		/// Consumes chars while isPart accepts them and returns them.
		/// </summary>
		private static unsafe String ReadWhile(ref IlTokenReader @this, delegate*<Char, Boolean> isPart)
		{
			StringBuilder? text = null;
			Int32 c = PeekChar(ref @this), start = @this.charPos;
			for (; c is not NoCharReadResult && @this.nextChar is null && isPart((Char)c); c = PeekChar(ref @this))
			{
				MoveNextChar(ref @this);
				if (@this.charPos == @this.charLen)
				{
					// The buffer is refilled from its start on the next peek, so the chars read so
					// far are kept first.
					(text ??= new StringBuilder()).Append(@this.charBuffer, start, @this.charPos - start);
					start = 0;
				}
			}
			String tail = @this.charPos > start ? new String(@this.charBuffer, start, @this.charPos - start) : String.Empty;
			return text is null ? tail : text.Append(tail).ToString();
		}
		/// <summary>
		/// Reads a string between two quote chars; a backslash escapes the char after it (\n, \t,
		/// \r, \b, \f, \v, \a, up to three octal digits, or the char itself).
		/// </summary>
		[SkipLocalsInit]
		private static String ReadQuoted(ref IlTokenReader @this, Char quote)
		{
			Position start = @this.PositionRef;
			StringBuilder text = new StringBuilder();
			Int32 c;
			MoveNextChar(ref @this);
			while (true)
			{
				if ((c = PeekChar(ref @this)) is NoCharReadResult or '\n') throw new IlFormatException(UnclosedString, start, @this.FileName);
				MoveNextChar(ref @this);
				if (c == quote) return text.ToString();
				if (c is '\\')
				{
					if ((c = PeekChar(ref @this)) is NoCharReadResult) continue;
					MoveNextChar(ref @this);
					switch (c)
					{
						case 'n': c = '\n'; break;
						case 't': c = '\t'; break;
						case 'r': c = '\r'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'v': c = '\v'; break;
						case 'a': c = '\a'; break;
						case >= '0' and <= '7':
							c -= '0';
							for (Int32 i = 0, d; i != 2 && (d = PeekChar(ref @this) - '0') is >= 0 and <= 7; i++)
							{
								MoveNextChar(ref @this);
								c = c * 8 + d;
							}
							break;
					}
				}
				text.Append((Char)c);
			}
		}
		/// <summary>
		/// Reads the next char, or returns -1 at the end of the file.
		/// </summary>
		public Int32 Read() => Read(out _);
		public Int32 Read(out Position position)
		{
			Int32 c = SkipWhite(ref this);
			position = PositionRef;
			if (c is not NoCharReadResult) MoveNextChar(ref this);
			return c;
		}
		/// <summary>
		/// Returns the next char without consuming it, or -1 at the end of the file.
		/// </summary>
		public Int32 Peek() => SkipWhite(ref this);
		public Int32 Peek(out Position position)
		{
			Int32 c = SkipWhite(ref this);
			position = PositionRef;
			return c;
		}
		/// <summary>
		/// Consumes the next char and returns -2 (CharsEqualResult) when it is c; otherwise returns
		/// that char without consuming it, or -1 at the end of the file.
		/// </summary>
		public Int32 CompareRead(Char c) => CompareRead(c, out _);
		public Int32 CompareRead(Char c, out Position position)
		{
			Int32 next = SkipWhite(ref this);
			position = PositionRef;
			if (next != c) return next;
			MoveNextChar(ref this);
			return CharsEqualResult;
		}
		/// <inheritdoc cref="CompareRead(Char)"/>
		/// <remarks>Whitespace and comments before the char are not skipped.</remarks>
		public Int32 CompareReadNoSkipWhite(Char c)
		{
			Int32 next = PeekChar(ref this);
			if (next != c) return next;
			MoveNextChar(ref this);
			return CharsEqualResult;
		}
		/// <summary>
		/// Consumes the next char, whitespace included.
		/// </summary>
		public void MoveNextNoSkipWhite()
		{
			if (PeekChar(ref this) is not NoCharReadResult) MoveNextChar(ref this);
		}
		/// <summary>
		/// Skips whitespace, comments and preprocessor directives.
		/// </summary>
		public void SkipBlanks() => SkipWhite(ref this);
		/// <summary>
		/// Reads the next word: null at the end of the file, a single-quoted name (isSpan), or an
		/// empty string, consuming nothing, when the next token is no word.
		/// </summary>
		public String? ReadWord() => ReadWord(out _, out _);
		public String? ReadWord(out Position position) => ReadWord(out position, out _);
		public String? ReadWord(out Boolean isSpan) => ReadWord(out _, out isSpan);
		public String? ReadWord(out Position position, out Boolean isSpan)
		{
			SkipWhite(ref this);
			return ReadWordHelper(ref this, out position, out isSpan);
		}
		/// <inheritdoc cref="ReadWord(out Position, out Boolean)"/>
		/// <remarks>Whitespace and comments before the word are not skipped.</remarks>
		public String? ReadWordNoSkipWhite() => ReadWordHelper(ref this, out _, out _);
		public String? ReadWordNoSkipWhite(out Boolean isSpan) => ReadWordHelper(ref this, out _, out isSpan);
		public String? ReadWordNoSkipWhite(out Position position, out Boolean isSpan) => ReadWordHelper(ref this, out position, out isSpan);
		/// <summary>
		/// Reads a string in double quotes, or in single quotes when singleQuote is set; returns
		/// null, consuming nothing, when the next token is no such string.
		/// </summary>
		public String? ReadStringSpan(Boolean singleQuote = false) => ReadStringSpan(out _, singleQuote);
		public String? ReadStringSpan(out Position position, Boolean singleQuote = false)
		{
			Char quote = singleQuote ? '\'' : '"';
			Boolean found = SkipWhite(ref this) == quote;
			position = PositionRef;
			return found ? ReadQuoted(ref this, quote) : null;
		}
		/// <summary>
		/// Reads a byte array: '(' and two-digit hexadecimal bytes up to ')'.
		/// </summary>
		[SkipLocalsInit]
		public Byte[] ReadBlob()
		{
			Position position;
			Int32 c;
			UInt32 high, low;
			if (Read(out position) != '(') throw new IlFormatException(BlobExpected, position, FileName);
			try
			{
				while ((c = Read(out position)) != ')')
				{
					if (c is NoCharReadResult) throw new IlFormatException(UnclosedBlob, position, FileName);
					if ((high = DigitValue(c)) > 15 || (low = DigitValue(PeekChar(ref this))) > 15) throw new IlFormatException(HexByteExpected, position, FileName);
					MoveNextChar(ref this);
					blob.Add((Byte)(high << 4 | low));
				}
				return blob.ToArray();
			}
			finally { blob.Dispose(); }
		}
		/// <summary>
		/// Reads the text of an integer: an optional '-', then letters and digits. Without a base
		/// argument, a 0x prefix gives base 16, 0b base 2, and none base 10; the prefix is dropped.
		/// Returns null at the end of the file.
		/// </summary>
		public String? ReadInteger(out Byte baseValue) => ReadInteger(out _, out baseValue);
		public String? ReadInteger(Byte baseValue) => ReadInteger(out _, baseValue);
		public String? ReadInteger(out Position currentPos, out Byte baseValue)
		{
			SkipWhite(ref this);
			return ReadIntegerNoSkipWhite(out currentPos, out baseValue);
		}
		public String? ReadInteger(out Position currentPos, Byte baseValue)
		{
			SkipWhite(ref this);
			return ReadIntegerNoSkipWhite(out currentPos, baseValue);
		}
		public String? ReadIntegerNoSkipWhite(out Byte baseValue) => ReadIntegerNoSkipWhite(out _, out baseValue);
		public String? ReadIntegerNoSkipWhite(Byte baseValue) => ReadIntegerNoSkipWhite(out _, baseValue);
		public String? ReadIntegerNoSkipWhite(out Position currentPos, out Byte baseValue)
		{
			baseValue = 10;
			return ReadIntegerHelper(ref this, out currentPos, ref baseValue, true);
		}
		public String? ReadIntegerNoSkipWhite(out Position currentPos, Byte baseValue) => ReadIntegerHelper(ref this, out currentPos, ref baseValue, false);
		[SkipLocalsInit]
		private static unsafe String? ReadIntegerHelper(ref IlTokenReader @this, out Position currentPos, ref Byte baseValue, Boolean detectBase)
		{
			currentPos = @this.PositionRef;
			Int32 c = PeekChar(ref @this);
			if (c is NoCharReadResult) return null;
			String sign = String.Empty;
			if (c is '-')
			{
				sign = "-";
				MoveNextChar(ref @this);
				c = PeekChar(ref @this);
			}
			if (detectBase && c is '0' && @this.nextChar is null)
			{
				MoveNextChar(ref @this);
				switch (PeekChar(ref @this) | 0x20)
				{
					case 'x': baseValue = 16; break;
					case 'b': baseValue = 2; break;
					default: sign += "0"; goto ReadDigits;
				}
				MoveNextChar(ref @this);
			}
		ReadDigits:
			return sign + ReadWhile(ref @this, &Char.IsAsciiLetterOrDigit);
		}
		/// <summary>
		/// Reads the text of a real number: an optional sign, then digits, '.', an exponent after
		/// 'e' or 'E', or the words NaN or Infinity (any case); format tells what was found.
		/// Returns null at the end of the file.
		/// </summary>
		public String? ReadFloat(out FormatFlags format) => ReadFloat(out _, out format);
		public String? ReadFloat(out Position currentPos, out FormatFlags format)
		{
			SkipWhite(ref this);
			return ReadFloatNoSkipWhite(out currentPos, out format);
		}
		public String? ReadFloatNoSkipWhite(out FormatFlags format) => ReadFloatNoSkipWhite(out _, out format);
		[SkipLocalsInit]
		public unsafe String? ReadFloatNoSkipWhite(out Position currentPos, out FormatFlags format)
		{
			currentPos = PositionRef;
			format = None;
			Int32 c = PeekChar(ref this), last = 0;
			if (c is NoCharReadResult) return null;
			StringBuilder text = new StringBuilder();
			if (c is '-' or '+')
			{
				if (c is '-') format = Negative;
				text.Append((Char)c);
				MoveNextChar(ref this);
				c = PeekChar(ref this);
			}
			if ((c | 0x20) is 'n' or 'i' && nextChar is null)
			{
				String word = (c | 0x20) is 'n' ? "NaN" : "Infinity";
				fixed (Char* w = word)
				{
					if (!ReadFloatWord(ref this, charPos - 1, w, (UInt64)word.Length * 2)) return text.ToString();
				}
				for (Int32 i = 0; i != word.Length; i++) pos.IncrementColumn();
				format |= (c | 0x20) is 'n' ? NaN : Infinity;
				return text.Append(word).ToString();
			}
			while (c is not NoCharReadResult && nextChar is null && (Char.IsAsciiLetterOrDigit((Char)c) || c is '.' || c is '-' or '+' && (last | 0x20) is 'e'))
			{
				if (c is '.') format |= DecimalPoint;
				else if ((c | 0x20) is 'e') format |= Exponent;
				text.Append((Char)(last = c));
				MoveNextChar(ref this);
				c = PeekChar(ref this);
			}
			return text.ToString();
		}
		/// <summary>
		/// The integer readers below share one pattern: read the digit text and its base, then let
		/// Number.TryParse check and convert it. Without a base argument the base comes from the
		/// text; the NoSkipWhite forms do not skip leading whitespace; the currentPos forms also
		/// return where the value was read.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, Boolean allowNeg) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Byte result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Byte result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, allowNeg);
		/// <summary>
		/// Signed targets take no allowNeg argument, since the sign belongs to the type's range.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out SByte result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out SByte result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out SByte result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out SByte result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out SByte result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out SByte result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out SByte result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out SByte result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, Boolean allowNeg) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt16 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt16 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int16 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int16 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int16 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int16 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int16 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int16 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int16 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int16 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, Boolean allowNeg) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt32 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt32 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int32 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int32 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int32 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int32 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int32 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int32 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int32 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int32 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, false);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, Boolean allowNeg) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out UInt64 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, out Position currentPos, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out UInt64 result, out Position currentPos, Byte baseValue, Boolean allowNeg) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result, allowNeg);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int64 result) => Number.TryParse(ReadInteger(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int64 result, Byte baseValue) => Number.TryParse(ReadInteger(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int64 result, out Position currentPos) => Number.TryParse(ReadInteger(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadInteger(out Int64 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadInteger(out currentPos, baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int64 result) => Number.TryParse(ReadIntegerNoSkipWhite(out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int64 result, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int64 result, out Position currentPos) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, out var baseValue), baseValue, out result);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParsingErrorCode TryReadIntegerNoSkipWhite(out Int64 result, out Position currentPos, Byte baseValue) => Number.TryParse(ReadIntegerNoSkipWhite(out currentPos, baseValue), baseValue, out result);
		/// <summary>
		/// Float readers follow the same pattern, with the detected format taking the place of the
		/// base.
		/// </summary>
		public ParsingErrorCode TryReadFloat(out Single result) => Number.TryParse(ReadFloat(out var format), format, out result);
		public ParsingErrorCode TryReadFloat(out Single result, out Position currentPos) => Number.TryParse(ReadFloat(out currentPos, out var format), format, out result);
		public ParsingErrorCode TryReadFloatNoSkipWhite(out Single result) => Number.TryParse(ReadFloatNoSkipWhite(out var format), format, out result);
		public ParsingErrorCode TryReadFloatNoSkipWhite(out Single result, out Position currentPos) => Number.TryParse(ReadFloatNoSkipWhite(out currentPos, out var format), format, out result);
		public ParsingErrorCode TryReadFloat(out Double result) => Number.TryParse(ReadFloat(out var format), format, out result);
		public ParsingErrorCode TryReadFloat(out Double result, out Position currentPos) => Number.TryParse(ReadFloat(out currentPos, out var format), format, out result);
		public ParsingErrorCode TryReadFloatNoSkipWhite(out Double result) => Number.TryParse(ReadFloatNoSkipWhite(out var format), format, out result);
		public ParsingErrorCode TryReadFloatNoSkipWhite(out Double result, out Position currentPos) => Number.TryParse(ReadFloatNoSkipWhite(out currentPos, out var format), format, out result);
	}
}
