using System;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Raised by the undo manager if it encounters a permissions problem with the temp
	/// directory, generally a fatal exception which should currently stop the application
	/// as it is a infrequent event.
	/// </summary>
	public class UndoFilePermissionException : UndoException
	{
		/// <summary>
		/// Creation constructor.
		/// </summary>
		/// <param name="message">Exception message</param>
		public UndoFilePermissionException(string message) : base(message)
		{ }

		/// <summary>
		/// Creation constructor for exception handling.
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="innerException">Inner exception preserved viz wrapping</param>
		public UndoFilePermissionException(string message, Exception innerException) : base(message, innerException)
		{ }
	}
}
