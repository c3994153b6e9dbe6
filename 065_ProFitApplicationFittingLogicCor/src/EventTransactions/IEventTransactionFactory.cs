/*
 * Contract for creating a transaction bound to a manager and its undo text.
 */
namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    internal interface IEventTransactionFactory
    {
        IEventTransaction CreateTransaction(IEventTransactionManager manager, string undoText);
    }
}
