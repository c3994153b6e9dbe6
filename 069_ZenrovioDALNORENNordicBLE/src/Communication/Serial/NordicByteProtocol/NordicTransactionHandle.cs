using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    /// <summary>
    /// Handle provided to send methods for manipulating the result of a particular command set.
    /// </summary>
    public class NordicTransactionHandle : INordicTransactionHandle
    {

        private readonly IKeyedProducerQueue<INordicVCPCommand, int> _routingTable;

        public int TransactionKey { get; }

        public NordicTransactionHandle(int transactionKey, IKeyedProducerQueue<INordicVCPCommand, int> routingTable)
        {
            TransactionKey = transactionKey;
            // A null routing table is rejected here, so the null check in Dispose never matters
            // for objects built through this constructor.
            _routingTable = routingTable ?? throw new System.ArgumentNullException(nameof(routingTable));
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Removes the consumer registered under TransactionKey so later results for
                    // this transaction are no longer routed to it; disposedValue makes repeated
                    // Dispose calls do nothing.
                    _routingTable?.RemoveConsumer(TransactionKey);
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
#pragma warning disable CA1063 // Implement IDisposable Correctly
        public void Dispose()
#pragma warning restore CA1063 // Implement IDisposable Correctly
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
