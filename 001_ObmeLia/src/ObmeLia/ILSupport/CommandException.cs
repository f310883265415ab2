/*
 * Exception carrying a message and, optionally, the name of the command it concerns; the
 * message-only constructor leaves CommandName null.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport {
	class CommandException : SystemException {
		public readonly string CommandName;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CommandException(string message, string commandName) : base(message) {
            CommandName = commandName;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public CommandException(string message) : base(message) {
		}
	}
}
