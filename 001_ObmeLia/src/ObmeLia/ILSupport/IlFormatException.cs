/*
 * Exception for input that does not follow the expected IL syntax, carrying the file and the
 * position where reading stopped. The constructors that take a position build their text through
 * InitMessage, which puts the file name and position before the message. They also keep both
 * values apart for callers that want them separately. The constructors without a position leave
 * FileName null and Position at its default.
 */
using System.Runtime.CompilerServices;
using ObmeLia.Runtime.CompilerServices;

namespace ObmeLia.ILSupport;

public partial class IlFormatException : IlSupportException
{
    private readonly string? fileName;
    public string? FileName
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => fileName;
    }
    private readonly Position position;
    public Position Position
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => position;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException() : base("Unexpected IL format.") { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(string? message) : base(message) { }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(in Position position, string fileName) : base(InitMessage(null, in position, fileName))
    {
        this.position = position;
        this.fileName = fileName;
    }
    /// <summary>
    /// Matches the in-parameter overload for callers that hold the position by value; both store
    /// the same fields and build the same text.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(Position position, string fileName) : base(InitMessage(null, in position, fileName))
    {
        this.position = position;
        this.fileName = fileName;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(string? message, in Position position, string fileName) : base(InitMessage(message, in position, fileName))
    {
        this.position = position;
        this.fileName = fileName;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(string? message, Position position, string fileName) : base(InitMessage(message, in position, fileName))
    {
        this.position = position;
        this.fileName = fileName;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static string InitMessage(string? message, Position position, string fileName) => InitMessage(message, in position, fileName);

    /// <summary>
    /// Takes the file and the current position from the token reader.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public IlFormatException(string message, in IlTokenReader tokenReader) : this(message, tokenReader.Position, tokenReader.FileName) { }

    /// <summary>
    /// A null or empty message falls back to the default text. The file name and the one-based
    /// line and column lead, e.g. "a.il(3,5): Unexpected token."; a null file name leaves "(3,5): ...".
    /// </summary>
    internal static string InitMessage(string? message, in Position position, string? fileName)
    {
        // An empty message counts as missing too, so the text never ends in a colon with nothing
        // after it.
        if (string.IsNullOrEmpty(message))
            message = "Unexpected IL format.";
        return fileName + position.ToString() + ": " + message;
    }
}
