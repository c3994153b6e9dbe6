/*
 * Creates the binaural transaction from a binaural manager and its adjustment engine.
 */
using ProFit.Application.FittingLogicCore.SessionNotes;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal interface IBinauralEventTransactionFactory
    {
        IEventTransaction CreateTransaction(IBinauralEventTransactionManager manager, AdjustmentEngine adjustmentEngine, IEventTransactionContext context);
    }
}
