namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    /// Disposing the manager is separate from disposing the transactions it creates; IsDisposed
    /// reports the former.
    /// </summary>
    public interface IEventTransactionManager :
        IDisposable
    {
        /// <summary>
        /// This event is raised when a transaction completes.
        /// </summary>
        event EventHandler<EventTransactionCompleteEventArgs>? TransactionComplete;

        /// <summary>
        /// Create and return an event transaction that will complete once the return object has been disposed.
        /// </summary>
        IEventTransaction CreateEventTransaction(
            IEventTransactionContext? context = null);

        /// <summary>
        /// Gets a value indicating whether or not this manager is empty.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        /// Gets the type of IEventTransaction that is currently being 
        /// watched by the event transaction manager.
        /// </summary>
        TransactionType ActiveTransactionType { get; }

        /// <summary>
        /// Gets a value indicating whether or not this 
        /// instance has been disposed.
        /// </summary>
        bool IsDisposed { get; }
    }
}
