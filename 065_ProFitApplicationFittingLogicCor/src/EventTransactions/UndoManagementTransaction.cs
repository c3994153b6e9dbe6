namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Configuration;
using ProFit.Framework.Undo;

/// <summary>
/// Represents an undo management transaction.
/// </summary>
public class UndoManagementTransaction : IEventTransaction
{
    private readonly IUndoManager _undoManager;
    private readonly IEventTransactionContext _transactionContext;

    /// <summary>Gets the transaction type.</summary>
    /// <value>
    /// <see cref="TransactionType.Undo"/>
    /// </value>
    public TransactionType TransactionType => TransactionType.Undo;

    /// <summary>
    /// Initializes a new instance of the <see cref="UndoManagementTransaction"/> class.
    /// </summary>
    /// <param name="undoManager">Provides undo service, and handles undo for the added functionality.</param>
    /// <param name="context">Contains data relevant to the transaction.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="undoManager"/> is <see langword="null"/><br/>
    /// -or-<br/>
    /// <paramref name="context"/> is <see langword="null"/>
    /// </exception>
    public UndoManagementTransaction(IUndoManager undoManager, IEventTransactionContext context)
    {
        _undoManager = undoManager.ThrowIfNull(nameof(undoManager));
        _transactionContext = context.ThrowIfNull(nameof(context));
        // The undo transaction is opened on construction; Dispose must run to end, abort or roll
        // it back.
        undoManager.UndoTransactionBegin(_transactionContext.UndoText, _transactionContext.SessionNotesAdjustmentContext?.UndoSynchronizationId);
    }

    /// <summary>
    /// Notify that an undo item was created from this transaction.
    /// </summary>
    public event EventHandler? UndoItemCreated;

    /// <inheritdoc cref="IUndoTransaction" />
    public UndoOperation TransactionCompleteOperation
    {
        // Reads and writes go through to the shared context, so a change here is visible to every
        // holder of that context.
        get => _transactionContext.UndoOperation;
        set => _transactionContext.UndoOperation = value;
    }

    /// <inheritdoc cref="IDisposable" />
    public void Dispose()
    {
        var undoOccurred = false;

        // The context's default UndoOperation decides what happens when nothing sets it; values
        // outside End, Abort and Rollback throw on dispose.
        switch (TransactionCompleteOperation)
        {
            case UndoOperation.End:
                // When the app setting is enabled, prefer the session notes undo text over the undo text
                var undoText = (AppConfigSettings.GetAppSettingBool("UseSessionNotesUndoText") == true ?
                            _transactionContext.SessionNotesAdjustmentContext?.UndoText : null) ?? _transactionContext.UndoText!;
                // End is sent to the injected undo manager, and only
                // its result can raise UndoItemCreated.
                undoOccurred = _undoManager
                            .UndoTransactionEnd(undoText,
                            _transactionContext.SessionNotesAdjustmentContext?.UndoSynchronizationId);
                break;

            case UndoOperation.Abort:
                _undoManager.UndoTransactionAbort();
                break;

            case UndoOperation.Rollback:
                _undoManager.UndoTransactionRollBack();
                break;

            default:
                throw new NotSupportedException();
        }

        // Abort and Rollback leave undoOccurred false, so the event is raised only when End
        // reports that an item was created.
        if (undoOccurred)
        {
            UndoItemCreated?.Invoke(this, EventArgs.Empty);
        }
    }
}
