/*
 * Undo and redo service. Undo and Redo each take an index, and events and flags report the stack
 * contents and whether an operation is in progress.
 */
using System;

namespace ProFit.Application.FittingViews
{
	public interface IUndoService
	{
		event EventHandler UndoStackChanged;
		event EventHandler RedoStackChanged;
		bool UndoItemsExist { get; }
		bool RedoItemsExist { get; }
		bool IsUndoInProcess { get; }
		bool IsRedoInProcess { get; }
		void Undo(int index);
		void Redo(int index);
	}
}
