using System;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Default exception thrown by the <see cref="UndoManager"/>.
	/// Precisely similar to the <see cref="ApplicationException"/>.
	/// </summary>
	[Serializable]
	public class UndoException : ApplicationException
	{
		/// <summary>
		/// Creation constructor.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public UndoException(string message) : base(message)
		{ }

		/// <summary>
		/// Creation constructor for exception handling only
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="inner">The exception that the constructed exception will wrap</param>
		public UndoException(string message, Exception inner) : base(message, inner)
		{ }

		/// <summary>
		/// Creation constructor.
		/// </summary>
		public UndoException()
		{ }
	}
}
