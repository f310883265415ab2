using System.IO;
using System.Text;
using ObmeLia.ILSupport;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

public class IlTokenReaderTests
{
    delegate void ReaderTest(ref IlTokenReader reader);

    static void With(string text, Encoding encoding, ReaderTest test)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, text, encoding);
        var reader = new IlTokenReader(path);
        try { test(ref reader); }
        finally
        {
            reader.Dispose();
            File.Delete(path);
        }
    }

    [Fact]
    public void ReadsWordsNamesStringsAndBlobsPastComments()
    {
        // UTF-8 with a byte order mark; the last word spans the first 2048-byte buffer.
        string head = "// c\n.class /* b\n c */ public 'a \\'b\\'' System.Object \"x\\t\\101\" ( 01 fF )";
        With(head + new string(' ', 2044 - head.Length) + "spanning", Encoding.UTF8, (ref IlTokenReader r) =>
        {
            Assert.Equal('.', r.Read());
            Assert.Equal("class", r.ReadWordNoSkipWhite());
            Assert.Equal("public", r.ReadWord(out Position p));
            Assert.Equal("(3,7)", p.ToString());
            Assert.Equal("a 'b'", r.ReadWord(out bool isSpan));
            Assert.True(isSpan);
            Assert.Equal("System", r.ReadWord());
            Assert.Equal(-2, r.CompareReadNoSkipWhite('.'));
            Assert.Equal("Object", r.ReadWordNoSkipWhite());
            Assert.Equal('"', r.CompareRead('('));
            Assert.Equal("x\tA", r.ReadStringSpan());
            Assert.Equal(new byte[] { 1, 0xFF }, r.ReadBlob());
            Assert.Equal("spanning", r.ReadWord());
            Assert.Null(r.ReadWord());
        });
    }

    [Theory]
    [InlineData("42", ParsingErrorCode.None, 42L)]
    [InlineData("-0x1F", ParsingErrorCode.None, -31L)]
    [InlineData("0b101", ParsingErrorCode.None, 5L)]
    [InlineData("0xFFFFFFFFFFFFFFFF", ParsingErrorCode.None, -1L)]
    [InlineData("9223372036854775808", ParsingErrorCode.Overflow, 0L)]
    [InlineData("12ab", ParsingErrorCode.Format, 0L)]
    [InlineData(")", ParsingErrorCode.NullOrEmpty, 0L)]
    public void ReadsIntegersInEachBase(string text, ParsingErrorCode code, long value)
    {
        With(" " + text, new UTF8Encoding(false), (ref IlTokenReader r) =>
        {
            Assert.Equal(code, r.TryReadInteger(out long result));
            Assert.Equal(value, result);
        });
    }

    [Fact]
    public void ReadsFloatsAndRejectsNegativeUnsigned()
    {
        With("1.5e3 -Infinity NaN 1e999 -1", new UTF8Encoding(false), (ref IlTokenReader r) =>
        {
            Assert.Equal(ParsingErrorCode.None, r.TryReadFloat(out double d));
            Assert.Equal(1500d, d);
            r.TryReadFloat(out d);
            Assert.Equal(double.NegativeInfinity, d);
            r.TryReadFloat(out d);
            Assert.True(double.IsNaN(d));
            Assert.Equal(ParsingErrorCode.Overflow, r.TryReadFloat(out float _));
            Assert.Equal(ParsingErrorCode.IntNeg, r.TryReadInteger(out uint _));
        });
    }

    [Fact]
    public void SkipsPreprocessorBranchesNotTaken()
    {
        // UTF-16 with a byte order mark.
        With("#define A\n#ifdef A\none\n#else\ntwo\n#endif\n#ifndef A\nthree\n#ifdef B\n#else\n#endif\n#endif\nfour", Encoding.Unicode, (ref IlTokenReader r) =>
        {
            Assert.Equal("one", r.ReadWord());
            Assert.Equal("four", r.ReadWord());
            Assert.Null(r.ReadWord());
        });
    }

    [Fact]
    public void UnclosedStringIsFormatErrorAtItsPosition()
    {
        With("ldstr\n  \"abc\n", new UTF8Encoding(false), (ref IlTokenReader r) =>
        {
            r.ReadWord();
            IlFormatException? error = null;
            try { r.ReadStringSpan(); }
            catch (IlFormatException e) { error = e; }
            Assert.NotNull(error);
            Assert.Equal((1UL, 2UL), (error.Position.LineOffset, error.Position.ColumnOffset));
        });
    }
}
