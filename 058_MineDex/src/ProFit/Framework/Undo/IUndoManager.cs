using System;

namespace ProFit.Framework.Undo
{
    /// <summary>
    /// The UndoManager interface
    /// </summary>
    public interface IUndoManager : IDisposable
    {
        /// <summary>
        /// Raised when the undo stack changes its count 
        /// </summary>
        event EventHandler UndoStackChanged;

        /// <summary>
        /// Raised when the redo stack changes its count 
        /// </summary>
        event EventHandler RedoStackChanged;

        /// <summary>
        /// Raised when the redo stack is cleared
        /// </summary>
        event EventHandler RedoStackCleared;

        /// <summary>
        /// Raised when your previously set IgnoreAllTransactions Changes 
        /// </summary>
        event EventHandler IgnoreAllTransactionsChanged;

        /// <summary>
        /// Gets the list of undo types to track
        /// </summary>
        UndoItemsToTrack UndoItemsToTrack { get; }

        /// <summary>
        /// Gets the undo stack
        /// </summary>
        UndoRedoStack UndoStack { get; }

        /// <summary>
        /// Gets the redo stack
        /// </summary>
        UndoRedoStack RedoStack { get; }

        /// <summary>
        /// Gets a value indicating whether the undo (or redo) is currently in progress.
        /// When this is true it means an internal operation is taking place.
        /// </summary>
        bool UndoRedoOperationInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether you want to ignore all transactions or not.
        /// </summary>
        bool IgnoreAllTransactions { get; }

        /// <summary>
        /// Call this method to ignore all future transactions until the return value of this method is disposed.
        /// </summary>
        /// <returns>An IgnoreTransactionsScope instance that takes advantage of the IDisposable interface. When the instance is disposed it will stop ignoring all transactions.</returns>
        IDisposable AcquireIgnoreTransactionsScope();

        /// <summary>
        /// Clears both the undo and redo stacks
        /// </summary>
        void ClearStacks();

        /// <summary>
        /// Performs one undo operation by using the given stack index to get which UndoRedoStack to pull from.
        /// </summary>
        /// <param name="stackIndex">The index of the stack to pull from.</param>
        void Undo(int stackIndex);

        /// <summary>
        /// Performs one redo operation by using the given stack index to get which UndoRedoStack to pull from.
        /// </summary>
        /// <param name="stackIndex">The index of the stack to pull from.</param>
        void Redo(int stackIndex);

        /// <summary>
        /// Re-serializes for undo.
        /// </summary>
        /// <param name="undoItemToReserialize">The undo item to reserialize.</param>
        void ReserializeForUndo(IReserializableUndoItem undoItemToReserialize);

        /// <summary>
        /// All this method does is to clear the redo stack.
        /// Clears the current redo stack without redoing.
        /// This method exists because if they press the undo button we want the redo stack to be cleared so we don't allow any more Redo operations.
        /// </summary>
        /// <param name="stackIndex">The index of the stack to pull from.</param>
        void UndoWithoutRedo(int stackIndex);

        /// <summary>
        /// Undos the transaction begin.
        /// </summary>
        /// <param name="undoRedoText">The UndoRedoText text.</param>
        /// <param name="undoSyncId">The undo synchronize identifier.</param>
        void UndoTransactionBegin(string undoRedoText, Guid? undoSyncId = null);

        /// <summary>
        /// Ends the undo transation.
        /// </summary>
        /// <param name="undoRedoText">The UndoRedoText text.</param>
        /// <param name="undoSyncId">The undo synchronize identifier.</param>
        bool UndoTransactionEnd(string undoRedoText, Guid? undoSyncId = null);

        /// <summary>
        /// Ends the undo transation.
        /// </summary>
        bool UndoTransactionEnd();

        /// <summary>
        /// Undos the transation roll back.
        /// </summary>
        void UndoTransactionRollBack();

        /// <summary>
        /// Undos the transation abort.
        /// </summary>
        void UndoTransactionAbort();

        /// <summary>
        /// Sets the ignore transactions without firing the event.
        /// </summary>
        /// <param name="ignore">if set to true [ignore].</param>
        void SetIgnoreAllTransactionsWithoutFiringEvent(bool ignore);

        /// <summary>
        /// Converts the undo file for email so that it can be opened and the undo bag recognized
        /// </summary>
        /// <param name="filename">The filename.</param>
        string ConvertUndoFileForEmail(string filename);
    }
}
