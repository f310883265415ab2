using System;
using System.Runtime.CompilerServices;
using System.Threading;
using dnlib.DotNet;
using ObmeLia.Threading;

namespace ObmeLia.ILSupport;

/// <summary>
/// Writes logged events to the standard error stream and counts the errors among them. It is also
/// dnlib's logger for the module writer and its metadata, so their errors are counted the same way.
/// </summary>
public class Logger : ILogger
{
    /// <summary>
    /// Errors logged so far. Only Interlocked writes it, since several threads may log at once.
    /// </summary>
    [InterlockedField]
    private int errorCount;

    /// <summary>
    /// A new logger on every read, so the errors of one run do not fail the next one.
    /// </summary>
    public static Logger Default
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => new();
    }

    public bool HasError
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => Volatile.Read(ref errorCount) != 0;
    }

    /// <summary>
    /// Writes the event's message and counts it when it is an error.
    /// </summary>
    public void Log(LoggerEventException e)
    {
        if (e.Evt is LoggerEvent.Error)
            _ = Interlocked.Increment(ref errorCount);
        Console.Error.WriteLine(e.Message);
    }

    void ILogger.Log(object sender, LoggerEvent loggerEvent, string format, params object[] args) =>
        Log(new LoggerEventException(RiCode.DnLib, loggerEvent, string.Format(format, args)));

    /// <summary>
    /// Info and the verbose levels are not written.
    /// </summary>
    bool ILogger.IgnoresEvent(LoggerEvent loggerEvent) => loggerEvent > LoggerEvent.Warning;
}
