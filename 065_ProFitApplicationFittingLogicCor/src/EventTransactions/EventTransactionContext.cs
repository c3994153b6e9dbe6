namespace ProFit.Application.FittingLogicCore.EventTransactions;

using ProFit.Application.FittingLogicCore.SessionNotes;

/// <summary>
/// Context object for creating <see cref="IEventTransaction">EventTransactions</see> from an <see cref="IEventTransactionManager"/>.
/// </summary>
public record EventTransactionContext(TransactionType TypeOfTransactionToCreate) : IEventTransactionContext
{
    /// <summary>
    /// Context object about the <see cref="ISessionNotesAdjustment">SessionNotesAdjustment</see> that may be created with this transaction.
    /// </summary>
    /// <value>
    /// Type: <see cref="SessionNotesAdjustmentContext"/><br/>
    /// Default: <see langword="null"/>
    /// </value>
    public ISessionNotesAdjustmentContext? SessionNotesAdjustmentContext { get; set; }

    /// <summary>
    /// Describes the operation that is taking place within the bounds of the <see cref="IUndoTransaction"/>.<br/>
    /// The text that represents the user action in the undo history for the undo/redo operations.
    /// </summary>
    /// <value>
    /// Type: <see cref="String"/><br/>
    /// Default: <see langword="null"/>
    /// </value>
    public string? UndoText { get; set; }

    /// <summary>Defines if an <see cref="IUndoTransaction"/> will be committed, rolled back, or aborted.</summary>
    /// <value>
    /// Type: <see cref="UndoOperation"/><br/>
    /// Default: <see langword="default"/>
    /// </value>
    public UndoOperation UndoOperation { get; set; }
}
