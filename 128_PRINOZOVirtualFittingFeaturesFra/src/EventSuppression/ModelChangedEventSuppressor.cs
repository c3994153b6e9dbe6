/*
 * Counts nested transactions in one shared integer. Each BeginTransaction call increments the
 * counter and hands EndTransactionCallback to the returned DisposableTransaction. That callback
 * decrements the counter and raises OuterTransactionFinished only when the count falls back to
 * zero. TransactionCurrentlyInProgress reports whether any transaction is still open.
 */
using System;
using System.Threading;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework.EventSuppression
{
    public class ModelChangedEventSuppressor : IModelChangedEventSuppressor
    {
        #region fields
        private int _transactionsInProgress;
        #endregion

        #region IModelChangedEventSuppressor
        public IDisposable BeginTransaction()
        {
            Interlocked.Increment(ref _transactionsInProgress);
            return new DisposableTransaction(EndTransactionCallback);
        }

        public event EventHandler OuterTransactionFinished;

        private void EndTransactionCallback()
        {
            // An end with no open transaction is rejected, so the counter never goes below zero.
            if(_transactionsInProgress == 0)
                throw new InvalidOperationException("EndTransactionCallback cannot be called when the transaction counter is already 0.  This should not be possible.");

            Interlocked.Decrement(ref _transactionsInProgress);
            // Example: two nested transactions raise the count to 2. The inner end leaves 1 and
            // raises nothing; the outer end leaves 0 and raises the event once, with null event
            // args.
            if (_transactionsInProgress == 0)
                OuterTransactionFinished?.Invoke(this, null);
        }

        public bool TransactionCurrentlyInProgress => _transactionsInProgress > 0;
        #endregion
    }
}
