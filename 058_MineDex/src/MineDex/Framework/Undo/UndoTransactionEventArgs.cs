using System;
using ProFit.Framework.Components;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Custom event args for the event fired at the begin and end of an undo/
	/// redo transaction.
	/// </summary>
	public sealed class UndoTransactionEventArgs : EventArgs
	{
		/// <summary>
		/// Reference to the editor responsible for the current transaction.
		/// </summary>
		public readonly FittingSide Side;
		/// <summary>
		/// Undo Text passed in to the undo manager outside of the scope of a transaction.
		/// </summary>
		public readonly string UndoRedoText;

		/// <summary>
		/// Empty args used when undo/redo stack is cleared from outside the
		/// context of a begin and end transaction update.
		/// </summary>
		public static UndoTransactionEventArgs Empty => new UndoTransactionEventArgs(string.Empty, default(FittingSide));

		/// <summary>
		/// Context aware constructor.
		/// </summary>
		/// <param name="undoRedoText">undo/redo text given by caller</param>
		/// <param name="side">which editor initiated the transaction</param>
		public UndoTransactionEventArgs(string undoRedoText, FittingSide side)
		{
			// Side and text are the pair the tracked-items handler checks: an empty text together
			// with the default side makes it end the transaction without replacing the stored undo
			// text, which is the shape the Empty instance has.
			Side = side;
			UndoRedoText = undoRedoText;
		}
	}
}
