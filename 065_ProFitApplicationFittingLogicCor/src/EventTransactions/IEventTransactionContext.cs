using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    /// This interface defines the data that the EventTransactionManager
    /// uses to determine the context of the event, if the event was
    /// raised in the context that we want to capture, and what information
    /// we want to capture.
    /// </summary>
    public interface IEventTransactionContext
    {
        /// <summary>
        /// Gets the supported content of the event.
        /// </summary>
        TransactionType TypeOfTransactionToCreate { get; }

        /// <summary>
        /// Gets or sets the Session Notes Adjustment 
        /// context used to adjust session notes or 
        /// combine transactions. If this is non-null,
        /// assume this context is for session notes.
        /// </summary>
        ISessionNotesAdjustmentContext? SessionNotesAdjustmentContext { get; set; }

        /// <summary>
        /// Gets or sets the undo text of this transaction. This will
        /// be optional to set, but used for any Undo Transactions.
        /// </summary>
        string? UndoText { get; set; }

        /// <summary>
        /// Gets or sets the undo operation of this transaction. This will 
        /// be optional to set, but used for any Undo Transactions.
        /// </summary>
        UndoOperation UndoOperation { get; set; }
    }
}
