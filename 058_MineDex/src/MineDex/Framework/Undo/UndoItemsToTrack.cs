using System;
using System.Collections.Generic;
using ProFit.Framework.Components;

namespace ProFit.Framework.Undo
{
	/// <summary>
	/// Overrides an <see cref="IEnumerable{UndoItemToTrack}"/> base class to provide add/remove 
	/// overrides used to hook/unhook undo item events.
	/// </summary>
	public class UndoItemsToTrack : List<UndoItemToTrack>
	{
		private readonly UndoManager _undoManager;

		/// <summary>
		/// Context aware constructor.
		/// </summary>
		/// <param name="undoManager">parent undomanager reference</param>
		public UndoItemsToTrack(UndoManager undoManager)
		{
			_undoManager = undoManager;
		}

		/// <summary>
		/// The serialized snapshot of all tracked items at the last committed or restored state;
		/// the manager compares it against new snapshots to decide whether anything changed.
		/// </summary>
		public byte[] LastBlobState { get; set; }

		/// <summary>
		/// Override the add method to hook the required events.
		/// </summary>
		/// <param name="undoItemToTrack">Item to track.</param>
		public void Add(UndoItemToTrack undoItemToTrack)
		{
			// The item joins the list before its events are hooked, so any event it raises already
			// finds it tracked.
			base.Add(undoItemToTrack);

			undoItemToTrack.UndoItem.UndoTransationBegin += undoItem_UndoTransationBegin;
			undoItemToTrack.UndoItem.UndoTransactionEnd += undoItem_UndoTransactionEnd;
			undoItemToTrack.UndoItem.UndoTransactionRollBack += UndoItem_UndoTransactionRollBack;
			undoItemToTrack.UndoItem.UndoTransactionAbort += UndoItem_UndoTransactionAbort;
			// Only items that can reserialize get this extra hook, and Remove unhooks it under the
			// same test.
			if (undoItemToTrack.UndoItem is IReserializableUndoItem)
			{
				((IReserializableUndoItem)undoItemToTrack.UndoItem).RequestReserializeForUndo += UndoItem_RequestReserializeForUndo;
			}
		}

		/// <summary>
		/// Provide an add method which uses the supplied item reference.
		/// </summary>
		/// <param name="undoItem"><see cref="IUndoItem"/> of interest.</param>
		public void Add(IUndoItem undoItem)
		{
			// take a copy of the object, in the serialized format so we don't have any shaddows
			// (ie. changes to the object being added being saved, undo needs to operate on a copy of 
			// the state). NOte use SerialiseForUndo to to handle overriding.
			var objectBeforeChange = undoItem.SerializeForUndo(); 
			// The snapshot is taken when the item is added, so later edits to the live object
			// cannot change this stored initial state.
			Add(new UndoItemToTrack(undoItem, objectBeforeChange));
		}

		/// <summary>
		/// Remove an item from the tracked list of item and unhook the events.
		/// </summary>
		/// <param name="undoItem"></param>
		public void Remove(UndoItemToTrack undoItem)
		{
			// A null entry is ignored rather than throwing.
			if (undoItem == null)
			{
				return;
			}
			// The handlers are unhooked even when the item was not in the list.
			base.Remove(undoItem);

			undoItem.UndoItem.UndoTransationBegin -= undoItem_UndoTransationBegin;
			undoItem.UndoItem.UndoTransactionEnd -= undoItem_UndoTransactionEnd;
			undoItem.UndoItem.UndoTransactionRollBack -= UndoItem_UndoTransactionRollBack;
			undoItem.UndoItem.UndoTransactionAbort -= UndoItem_UndoTransactionAbort;
			if (undoItem.UndoItem is IReserializableUndoItem)
			{
				((IReserializableUndoItem)undoItem.UndoItem).RequestReserializeForUndo -= UndoItem_RequestReserializeForUndo;
			}
		}

		/// <summary>
		/// Remove an item at a given index from the tracked list of items and unhook the events.
		/// </summary>
		/// <param name="index"></param>
		public void Remove(int index)
		{
			// The entry is read before removal so its events can still be unhooked afterwards.
			var undoItemToTrack = this[index];
			RemoveAt(index);

			undoItemToTrack.UndoItem.UndoTransationBegin -= undoItem_UndoTransationBegin;
			undoItemToTrack.UndoItem.UndoTransactionEnd -= undoItem_UndoTransactionEnd;
			undoItemToTrack.UndoItem.UndoTransactionRollBack -= UndoItem_UndoTransactionRollBack;
			undoItemToTrack.UndoItem.UndoTransactionAbort -= UndoItem_UndoTransactionAbort;
			if (undoItemToTrack.UndoItem is IReserializableUndoItem)
			{
				((IReserializableUndoItem)undoItemToTrack.UndoItem).RequestReserializeForUndo -= UndoItem_RequestReserializeForUndo;
			}
		}


		/// <summary>
		/// <see cref="List{UndoItemToTrack}.GetEnumerator"/>
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<UndoItemToTrack> GetEnumerator()
		{
			// Hides the base enumerator but gives the same sequence.
			return base.GetEnumerator();
		}

		// Provide methods which are used as handlers for the events attached to each undo item being tracked.

		/// <summary>
		/// Event handler passed on to the undo item when an undo event begins.
		/// </summary>
		private void undoItem_UndoTransationBegin(object sender, UndoTransactionEventArgs e)
		{
			// Only the text goes on to the manager; the side and any sync id are dropped at this
			// point.
			_undoManager.UndoTransactionBegin(e.UndoRedoText);
		}

		/// <summary>
		/// Event handler passed on to the undo item when an undo event ends.
		/// </summary>
		private void undoItem_UndoTransactionEnd(object sender, UndoTransactionEventArgs e)
		{
			// An empty text together with the default side, as carried by
			// UndoTransactionEventArgs.Empty, means no replacement text was given, so the stored
			// text is kept.
			if (e.Side == default(FittingSide) && e.UndoRedoText.Equals(string.Empty))
			{
				_undoManager.UndoTransactionEnd();
				return;
			}

			_undoManager.UndoTransactionEnd(e.UndoRedoText);
		}

		/// <summary>
		/// Event handler passed on to the undo item when a rollback occurrs.
		/// </summary>
		private void UndoItem_UndoTransactionRollBack(object sender, EventArgs e)
		{
			_undoManager.UndoTransactionRollBack();
		}

		/// <summary>
		/// Event handler passed on to the undo item when the undo item encounters a transaction abort.
		/// </summary>
		private void UndoItem_UndoTransactionAbort(object sender, EventArgs e)
		{
			_undoManager.UndoTransactionAbort();
		}

		/// <summary>
		/// Event handler passed on to the undo item implementing <see cref="IReserializableUndoItem"/> interface.
		/// </summary>
		private void UndoItem_RequestReserializeForUndo(object sender, EventArgs e)
		{
			// The sender is cast unchecked; only items that implement IReserializableUndoItem are
			// hooked to this handler.
			_undoManager.ReserializeForUndo((IReserializableUndoItem)sender);
		}
	}
}
