/*
 * Builds binaural transactions and decides whether each side should also get its own transaction.
 */
using JetBrains.Annotations;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    [UsedImplicitly]
    internal class BinauralEventTransactionFactory : IBinauralEventTransactionFactory
    {
        public IEventTransaction CreateTransaction(IBinauralEventTransactionManager manager, AdjustmentEngine adjustmentEngine, IEventTransactionContext context)
        {
            // When the context is null or asks for event suppression, each side's manager is asked
            // for a transaction with a null context. The binaural transaction therefore holds the
            // only context. In any other case an empty pair is passed in.
            var transactions = context == null || context.UseDormerex2EventSuppression
                ? new Pair<IEventTransaction>(manager.MonauralTransactionManagers.Left.CreateEventTransaction(null), manager.MonauralTransactionManagers.Right.CreateEventTransaction(null))
                : new Pair<IEventTransaction>();
            return new BinauralEventTransaction(manager, transactions, adjustmentEngine, context);
        }
    }
}
