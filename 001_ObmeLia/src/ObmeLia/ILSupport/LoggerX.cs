using System;
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport;

/// <summary>
/// Logs the tool's own errors. Each call returns the event it logged.
/// </summary>
public static class LoggerX
{
    /// <summary>
    /// An ApplicationException is kept on the event and gives its text; any other exception gives
    /// only its message.
    /// </summary>
    [SkipLocalsInit]
    public static LoggerEventException Error(this Logger logger, Exception e)
    {
        var evt = e as LoggerEventException
                  ?? (e is ApplicationException appEx
                          ? new LoggerEventException(RiCode.ILSupport, LoggerEvent.Error, appEx)
                          : new LoggerEventException(RiCode.ILSupport, LoggerEvent.Error, e.Message, e));
        logger.Log(evt);
        return evt;
    }

    /// <summary>
    /// An error at a position in a source file.
    /// </summary>
    [SkipLocalsInit]
    public static LoggerEventException Error(this Logger logger, string message, string fileName, Position position)
    {
        var evt = new LoggerEventException(RiCode.ILSupport, LoggerEvent.Error, fileName, position, message);
        logger.Log(evt);
        return evt;
    }
}
