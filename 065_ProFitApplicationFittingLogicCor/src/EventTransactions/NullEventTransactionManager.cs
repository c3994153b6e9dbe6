/*
 * A manager that never creates transactions: CreateEventTransaction returns null, IsEmpty is
 * always true, and Dispose and RemoveTransaction do nothing.
 */
using System;

namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    class NullEventTransactionManager : IEventTransactionManager
    {
        public event EventHandler TransactionsComplete;

        #region IEventTransactionManager Members

        public IEventTransaction CreateEventTransaction(string undoText = null)
        {
            // Callers get null from this manager and must handle it.
            return null;
        }
        public bool IsEmpty => true;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        public void RemoveTransaction(IEventTransaction transaction)
        {
        }

        #endregion
    }
}
