/*
 * Carries a logged event, from the tool or from dnlib's writer, both as an exception and as a
 * plain value. LoggerEventException keeps the event's source, level, an optional inner
 * ApplicationException and a file position, and builds its Message lazily from them. Every setter
 * clears the cached text, so the next read rebuilds it. ToArgs copies the finished message and
 * file position into a LoggerEventArgs, and FilePos formats the file and position that lead that
 * message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using dnlib.DotNet;
using ObmeLia.Extensions;
using ObmeLia.Memory;
using ObmeLia.Runtime.CompilerServices;
using ObmeLia.Threading;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace ObmeLia.ILSupport;

/// <summary>
/// File name with an optional position, used both as the prefix of a logged message and as the
/// location handed on in LoggerEventArgs.
/// </summary>
public readonly struct FilePos(string? fileName, Position? position = null)
{
    public readonly string? FileName = fileName;
    public readonly Position? Position = position;
    public FilePos(string? fileName) : this(fileName, null) { }

    /// <summary>
    /// A null name gives false without touching the file system.
    /// </summary>
    public bool FileExists
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => FileName is not null && FileX.Exists(FileName);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [SkipLocalsInit]
    public override string ToString()
    {
        // With a position, its text follows the name directly, with no separator between them.
        if (!Unsafe.TryGetValueOrDefault(in Position, out var position))
            return FileName!;
        return FileName + position;
    }
}

/// <summary>
/// Value snapshot of one logged event; FilePos stays null with the three-argument constructor and
/// is set only by the four-argument one, which ToArgs always uses.
/// </summary>
public readonly struct LoggerEventArgs(RiCode riCode, LoggerEvent? evt, string? message)
{
    public readonly RiCode RiCode = riCode;
    public readonly LoggerEvent? Evt = evt;
    public readonly string? Message = message;
    public readonly FilePos? FilePos = null;
    public LoggerEventArgs(RiCode riCode, LoggerEvent? evt, string? message, FilePos filePos) : this(riCode, evt, message) => FilePos = filePos;
}

/// <summary>
/// Which part reported a logged event: the tool itself, or dnlib's module writer through ILogger.
/// </summary>
public enum RiCode : byte
{
    ILSupport,
    DnLib,
}

public partial class LoggerEventException : IlSupportException
{
    private RiCode riCode;
    public RiCode RI_Code {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => riCode;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set { ResetMessage(); riCode = value; }
    }

    private LoggerEvent? evt;
    public LoggerEvent? Evt {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => evt;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set { ResetMessage(); evt = value; }
    }

    /// <summary>
    /// Cached text built by GetMessage; null means it must be built again on the next read.
    /// </summary>
    [InterlockedField]
    private string? message;

    public override string Message
    {
        [SkipLocalsInit]
        get {
            ref string? message = ref this.message;
            // The text is built only while none is cached, and CompareExchange stores it only if
            // the field is still null. When two threads race, one string wins and both return it,
            // because the return reads the field through the same reference.
            if (Internal2.InterlockedRead(in message) is null)
                _ = Interlocked.CompareExchange(ref message, GetMessage(), null);
            return message;
        }
    }

    private ApplicationException? appEx;
    public ApplicationException? ApplicationException
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => appEx;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set { ResetMessage(); appEx = value; }
    }

    private string? fileName;
    public string? FileName
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => fileName;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set { ResetMessage(); fileName = value; }
    }
    private Position? filePosition;
    public Position? FilePosition
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => filePosition;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set { ResetMessage(); filePosition = value; }
    }
    /// <summary>
    /// Without a message argument the base parameterless constructor runs, so base.Message, which
    /// becomes the text after the level, is the general IL-support default.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt) { this.riCode = riCode; this.evt = evt; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, string message) : base(message) { this.riCode = riCode; this.evt = evt; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, string message, Exception inner) : base(message, inner) { this.riCode = riCode; this.evt = evt; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, ApplicationException appEx) { this.riCode = riCode; this.evt = evt; this.appEx = appEx; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, ApplicationException appEx, string message) : base(message) { this.riCode = riCode; this.evt = evt; this.appEx = appEx; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, ApplicationException appEx, string message, Exception inner) : base(message, inner) { this.riCode = riCode; this.evt = evt; this.appEx = appEx; }
    /// <summary>
    /// The position is kept only together with a file name; with a null or empty name it stays
    /// null, and GetMessage leaves out the file part.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, string fileName, Position filePosition) { this.riCode = riCode; this.evt = evt; if (!Unsafe.IsNullOrEmpty(this.fileName = fileName)) this.filePosition = filePosition; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, string fileName, Position filePosition, string message) : base(message) { this.riCode = riCode; this.evt = evt; if (!Unsafe.IsNullOrEmpty(this.fileName = fileName)) this.filePosition = filePosition; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventException(RiCode riCode, LoggerEvent evt, string fileName, Position filePosition, string message, Exception inner) : base(message, inner) { this.riCode = riCode; this.evt = evt; if (!Unsafe.IsNullOrEmpty(this.fileName = fileName)) this.filePosition = filePosition; }

    /// <summary>
    /// Message here is the fully built text, with level and file prefix, so the args carry the same
    /// line the exception shows.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public LoggerEventArgs ToArgs() => new LoggerEventArgs(RI_Code, Evt, Message, new FilePos(FileName, FilePosition));
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void ResetMessage() => Interlocked.Exchange(ref message, null!);

    /// <summary>
    /// "file(line,col): error: text". The file part is left out without a file name; the text is
    /// the ApplicationException's message when there is one, else the message given.
    /// </summary>
    [SkipLocalsInit]
    private string GetMessage()
    {
        // A null level counts as an error, and the level's name is lowercased; for example,
        // LoggerEvent.Warning with message "Bad token." gives "warning: Bad token.".
        var text = (evt ?? LoggerEvent.Error).ToString().ToLowerInvariant() + ": " + (appEx is null ? base.Message : appEx.Message);
        // With a file, the FilePos text and a colon go in front: file name, then position, then ":
        // warning: Bad token.".
        return Unsafe.IsNullOrEmpty(fileName) ? text : new FilePos(fileName, filePosition) + ": " + text;
    }
}
