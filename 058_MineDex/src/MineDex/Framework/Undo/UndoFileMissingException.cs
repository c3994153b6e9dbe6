using System;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Raised by the <see cref="UndoManager"/> when an undo file cannot be found.
	/// This is generally a non-fatal condition since the manager can handle this as
	/// a quiet failure and retain RAM as a memory backing store (this was the default
	/// behaviour prior to the undo manager being fully implemented).
	/// </summary>
	public class UndoFileMissingException : UndoException
	{
		/// <summary>
		/// Creation constructor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public UndoFileMissingException(string message) : base(message)
		{ }

		/// <summary>
		/// Creation constructor for exception handling.
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="inner">Inner exception</param>
		public UndoFileMissingException(string message, Exception inner) : base(message, inner)
		{ }

	}
}
