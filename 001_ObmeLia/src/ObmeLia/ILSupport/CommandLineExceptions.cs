/*
 * Error types for bad command-line arguments, which CommandLine reports through its logger: one
 * general base and three kinds that each carry the name of the offending command. Each kind builds
 * its text in its own InitMessage. That method uses a fixed default when the message is null or
 * empty, and adds the command name in parentheses at the end when one is given. CommandLine's
 * parser returns these objects instead of throwing them and logs each one, so every failing
 * argument is reported and the loop goes on to the next.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport;

/// <summary>
/// Common base of the three command kinds below, so a logger or catch can take them all as one
/// type; its text is a plain message with no command name added.
/// </summary>
public class CommandLineException : IlSupportException
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandLineException() : base("Invalid command line.") { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandLineException(string message) : base(message) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandLineException(string message, Exception inner) : base(message, inner) { }
}

/// <summary>
/// Stands for an argument CommandLine could not parse at all; there the whole argument text, not
/// just a name, becomes CommandName.
/// </summary>
public class InvalidCommandException : CommandLineException
{
    private readonly string? commandName;
    public string? CommandName
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => commandName;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandException() : base(InitMessage()) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandException(string? commandName) : base(InitMessage(commandName)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandException(string? commandName, string? message) : base(InitMessage(commandName, message)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandException(string? commandName, string? message, Exception inner) : base(InitMessage(commandName, message), inner) => this.commandName = commandName;
    /// <summary>
    /// For example, a null message with command name "x" gives "Invalid command. (Command name:
    /// 'x')", while a null or empty command name gives the bare message.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [return: NotNullIfNotNull(nameof(message))]
    private static string? InitMessage(string? commandName = null, string? message = null)
    {
        if (string.IsNullOrEmpty(message))
            message = "Invalid command.";
        if (string.IsNullOrEmpty(commandName))
            return message;
        commandName = string.Format("(Command name: '{0}')", commandName);
        return message + ' ' + commandName;
    }
}
/// <summary>
/// Stands for a known command whose value is missing or unreadable or names a file that does not
/// exist, and also for a missing Input or Output; message "No output file." with command "Output"
/// becomes "No output file. (Command name: 'Output')".
/// </summary>
public class InvalidCommandFormatException : CommandLineException
{
    private readonly string? commandName;
    public string? CommandName
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => commandName;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandFormatException() : base(InitMessage()) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandFormatException(string? commandName) : base(InitMessage(commandName)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandFormatException(string? commandName, string? message) : base(InitMessage(commandName, message)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public InvalidCommandFormatException(string? commandName, string? message, Exception inner) : base(InitMessage(commandName, message), inner) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [return: NotNullIfNotNull(nameof(message))]
    private static string? InitMessage(string? commandName = null, string? message = null)
    {
        if (string.IsNullOrEmpty(message))
            message = "Invalid command format.";
        if (string.IsNullOrEmpty(commandName))
            return message;
        commandName = string.Format("(Command name: '{0}')", commandName);
        return message + ' ' + commandName;
    }
}
/// <summary>
/// Stands for a name that maps to no field CommandLine can set from text; CommandLine also keeps
/// each such argument in its Extra set.
/// </summary>
public class CommandNotSupportedException : CommandLineException
{
    private readonly string? commandName;
    public string? CommandName
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => commandName;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandNotSupportedException() : base(InitMessage()) { }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandNotSupportedException(string? commandName) : base(InitMessage(commandName)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandNotSupportedException(string? commandName, string? message) : base(InitMessage(commandName, message)) => this.commandName = commandName;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public CommandNotSupportedException(string? commandName, string? message, Exception inner) : base(InitMessage(commandName, message), inner) => this.commandName = commandName;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [return: NotNullIfNotNull(nameof(message))]
    private static string? InitMessage(string? commandName = null, string? message = null)
    {
        // Same steps as the other two kinds, with only the default text differing, so a change to
        // the format must be made in all three.
        if (string.IsNullOrEmpty(message))
            message = "Command not supported.";
        if (string.IsNullOrEmpty(commandName))
            return message;
        commandName = string.Format("(Command name: '{0}')", commandName);
        return message + ' ' + commandName;
    }
}
