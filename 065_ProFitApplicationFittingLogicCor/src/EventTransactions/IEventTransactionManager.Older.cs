using System;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    /// Classes that implement this interface manage EventTransactions of 
    /// certain EventTransaction instances.  A *manager* is responsible for
    /// deciding, based on certain criteria, whether an EventTransaction
    /// is appropriate or not
    /// </summary>
    public interface IEventTransactionManager : IDisposable
    {
        event EventHandler TransactionsComplete;

        IEventTransaction CreateEventTransaction(string undoText = null);
        bool IsEmpty { get; }
    }
}
