using System;
using ProFit.Framework.Components;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Simple base class used by specific and concrete undo items provides event and methods for 
	/// begin /end etc plus unique instance id.
	/// </summary>
	public abstract class UndoItemBase : IUndoItem
	{
		/// <summary>
		/// Serializes the state of the undo item into a byte array.
		/// </summary>
		/// <returns>The serialized item</returns>
		public abstract byte[] SerializeForUndo();

		/// <summary>
		/// Deserialize an item state previously saved by using SerializeForUndo into the property class.
		/// </summary>
		/// <param name="serializedData"></param>
		public abstract void DeserializeIntoForUndo(byte[] serializedData);
		/// <summary>
		/// Overload carrying a skipAidIsKingData flag; the manager in this module only calls the
		/// single-argument form.
		/// </summary>
		public abstract void DeserializeIntoForUndo(byte[] serializedData, bool skipAidIsKingData);

		/// <summary>
		/// Raised when an undo transaction is started.
		/// </summary>
		public event UndoTransationEventHandler UndoTransationBegin;
		/// <summary>
		/// Raised when an undo transaction is ended.
		/// </summary>
		public event UndoTransationEventHandler UndoTransactionEnd;
		/// <summary>
		/// Raised when an undo transaction is rolled back.
		/// </summary>
		public event EventHandler UndoTransactionRollBack;
		/// <summary>
		/// Raised when an undo transaction is aborted.
		/// </summary>
		public event EventHandler UndoTransactionAbort;
		// Class that inherit this base need a unique guid to distinguis between instances.
		// To avoid having to add this code in the derived classes it is done here instead.
		public Guid UniqueObjectInstanceID { get; } = Guid.NewGuid();

		/// <summary>
		/// Event dispatcher for <see cref="UndoTransationBegin"/> event.
		/// </summary>
		/// <param name="undoRedoText">Opt text supplied by caller</param>
		/// <param name="side">Which editor is underpinning the transaction</param>
		protected void OnUndoTransationBegin(string undoRedoText, FittingSide side)
		{
			// The arguments carry the caller's text and side on to UndoItemsToTrack, which turns
			// them into manager begin and end calls.
			UndoTransationBegin?.Invoke(this, new UndoTransactionEventArgs(undoRedoText, side));
		}
		/// <summary>
		/// Event dispatcher for <see cref="UndoTransactionEnd"/> event.
		/// </summary>
		/// <param name="undoRedoText">Opt text supplied by caller</param>
		/// <param name="side">Which editor is underpinning the transaction</param>
		protected void OnUndoTransactionEnd(string undoRedoText, FittingSide side)
		{
			// Raising this with an empty text and the default side makes the tracked-items handler
			// close the transaction without overwriting the manager's stored undo text.
			UndoTransactionEnd?.Invoke(this, new UndoTransactionEventArgs(undoRedoText, side));
		}

		/// <summary>
		/// Event dispatcher for <see cref="UndoTransactionRollBack"/> event.
		/// </summary>
		/// <param name="args">empty <see cref="EventArgs"/> reference</param>
		protected void OnUndoTransactionRollBack(EventArgs args)
		{
			// Items cannot raise this event directly from outside, so derived classes signal a
			// rollback through this method.
			UndoTransactionRollBack?.Invoke(this, args);
		}

		/// <summary>
		/// Event dispatcher for <see cref="UndoTransactionAbort"/> event.
		/// </summary>
		/// <param name="args">empty <see cref="EventArgs"/> reference</param>
		protected void OnUndoTransactionAbort(EventArgs args)
		{
			UndoTransactionAbort?.Invoke(this, args);
		}

	}
}
