namespace ProFit.Application.FittingLogicCore.EventTransactions;

using System.Diagnostics.CodeAnalysis;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Undo;
using ProFit.Application.FittingLogicCore.SessionNotes;

/// <summary>Manager for creating <see cref="IEventTransaction"/> in monaural fitting.</summary>
public class MonauralEventTransactionManager : EventTransactionManager
{
    private readonly IFittingInstrument _fittingInstrument;
    private readonly IUndoManager _undoManager;
    private readonly ISessionNotesAdjustmentEngine _adjustmentEngine;

    /// <summary>
    /// Initializes a new instance of the <see cref="MonauralEventTransactionManager"/> class.
    /// </summary>
    /// <param name="fittingInstrument">An instrument for the fitting of hearing aids to ears, including all the data.</param>
    /// <param name="adjustmentEngine">Engine for managing <see cref="ISessionNotesAdjustment"/>.</param>
    /// <param name="undoManager">Provides undo service, and handles undo for the added functionality (which is all of the adjustable parameters).</param>
    public MonauralEventTransactionManager(IFittingInstrument fittingInstrument, ISessionNotesAdjustmentEngine adjustmentEngine, IUndoManager undoManager)
    {
        _fittingInstrument = fittingInstrument.ThrowIfNull(nameof(fittingInstrument));
        _adjustmentEngine = adjustmentEngine.ThrowIfNull(nameof(adjustmentEngine));
        _undoManager = undoManager.ThrowIfNull(nameof(undoManager));
    }

    /// <inheritdoc />
    protected override bool TryCreateTransaction(IEventTransactionContext context, [NotNullWhen(true)] out IAggregateEventTransaction? eventTransaction)
    {
        // Without a virtual hearing aid no transaction is built and the method returns false.
        eventTransaction = null;
        if ((_fittingInstrument.VirtualHearingAid != null))
        {
            var firstPassTransactions = CreateTransactionsFromContext(context, _fittingInstrument, _adjustmentEngine, _undoManager);
            // An empty result means no transaction type in the context produced anything, so
            // callers get false rather than an empty aggregate.
            if (firstPassTransactions.Count is 0)
            {
                return false;
            }

            // Items are sorted by their position in the disposal order: undo first, then session
            // notes, then the event suppressions. A type missing from that order gets index -1 and
            // sorts to the front.
            var disposalOrder = context.TypeOfTransactionToCreate.DisposalOrder().ToList();
            eventTransaction = new AggregateEventTransaction(firstPassTransactions.OrderBy(x => disposalOrder.IndexOf(x.TransactionType)).ToArray());
        }

        return eventTransaction != null;
    }
}
