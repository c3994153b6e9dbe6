namespace ProFit.Application.FittingLogicCore.EventTransactions;


using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.SessionNotes;

/// <summary>
/// Represents a session notes adjustment transaction.
/// </summary>
public class SessionNotesTransaction : IEventTransaction
{
    private readonly ISessionNotesAdjustmentEngine _adjustmentEngine;
    private readonly IEventTransactionContext _context;

    /// <summary>Gets the transaction type.</summary>
    /// <value>
    /// <see cref="TransactionType.SessionNotes"/>
    /// </value>
    public TransactionType TransactionType => TransactionType.SessionNotes;

    /// <summary>
    /// Initializes a new instance of the <see cref="SessionNotesTransaction"/> class.
    /// </summary>
    /// <param name="adjustmentEngine">Engine for managing <see cref="ISessionNotesAdjustment"/>.</param>
    /// <param name="context">Contains data relevant to the transaction.</param>
    public SessionNotesTransaction(ISessionNotesAdjustmentEngine adjustmentEngine, IEventTransactionContext context)
    {
        _adjustmentEngine = adjustmentEngine.ThrowIfNull(nameof(adjustmentEngine));
        _context = context;
        // The session adjustment begins on construction, so each instance must be disposed exactly
        // once to end it.
        _adjustmentEngine.BeginSessionAdjustment();
    }

    /// <summary>
    /// Gets or sets a value indicating if an undo item will be created in this transaction.
    /// </summary>
    public bool WasUndoItemCreated { get; set; } = false;

    /// <inheritdoc/>
    public void Dispose()
    {
        // A note is created if an undo item was created, or if `AlwaysNote` on `SessionNotesAdjustmentDetails` is set.
        var alwaysNote = WasUndoItemCreated || _context.SessionNotesAdjustmentContext?.Details?.AlwaysNote == true;
        // Passing null ends the adjustment without recording a note; the context is passed only
        // when an undo item was created or AlwaysNote is true.
        _adjustmentEngine.EndSessionAdjustment(alwaysNote ? _context.SessionNotesAdjustmentContext : null);
    }
}
