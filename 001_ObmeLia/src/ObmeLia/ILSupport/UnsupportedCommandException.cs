using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport {
	partial class UnsupportedCommandException : CommandException {
		/// <summary>
		/// The message text comes from GetMessage, and the name is also kept on the exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public UnsupportedCommandException(string commandName) : base(GetMessage(commandName), commandName) {
		}

		/// <summary>
		/// For example "Command not supported. (Command name: 'x')".
		/// </summary>
		static string GetMessage(string commandName) => string.Format("Command not supported. (Command name: '{0}')", commandName);
	}
}
