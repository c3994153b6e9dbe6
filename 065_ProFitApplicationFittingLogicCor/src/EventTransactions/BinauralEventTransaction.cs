/*
 * Ties a left and right pair of event transactions to one binaural transaction. The base class
 * opens the undo transaction and session adjustment when given a context, and on dispose releases
 * both side transactions before closing the undo transaction.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal class BinauralEventTransaction : EventTransaction
    {
        private readonly IReadOnlyPair<IEventTransaction> _transactions;

        public BinauralEventTransaction(IEventTransactionManager manager, IReadOnlyPair<IEventTransaction> transactions, AdjustmentEngine adjustmentEngine, IEventTransactionContext context)
            : base(manager, adjustmentEngine, context)
        {
            _transactions = transactions.ThrowIfNull(nameof(transactions));
        }

        protected override void DisposeInternal()
        {
            // This runs from the base Dispose before the undo transaction is closed, so each
            // side's suppression ends first.
            foreach (var transaction in _transactions)
            {
                transaction.Dispose();
            }
        }
    }
}
