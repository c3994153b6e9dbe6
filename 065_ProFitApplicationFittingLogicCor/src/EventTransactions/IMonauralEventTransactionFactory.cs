/*
 * Creates a single-side transaction for a manager.
 */
namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal interface IMonauralEventTransactionFactory
    {
        IEventTransaction CreateTransaction(IEventTransactionManager manager, IEventTransactionContext context);
    }
}
