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
	using static MakesNet.MakesNet;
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
			UInt32 c1;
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
					Int32 t = (Int32)(c | 32);
					c1 = (UInt32)t;
					if ((UInt32)(t - 97) <= 25)
					{
						if ((w | 32) != (Int32)c1) goto ReturnFalse;
						continue;
					}
				}
				// Chars that are not letters always need an exact match, even with ignoreCase set.
				if (c != w) goto ReturnFalse;
			}
			if ((charPos = charPos + 1) != count)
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
