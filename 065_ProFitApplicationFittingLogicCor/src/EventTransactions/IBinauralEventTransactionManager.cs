/*
 * Extends the transaction manager so it can open a transaction, from a context, that is limited to
 * chosen fitting sides.
 */
using ProFit.Framework.Components;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    public interface IBinauralEventTransactionManager :
        IEventTransactionManager
    {
        IEventTransaction CreateTransactionOnSide(
            IEventTransactionContext context,
            FittingSide transactionSides);
    }
}
