namespace ProFit.Application.FittingLogicCore.EventTransactions
{
    /// <summary>
    /// An event transaction that completes once it has been disposed.
    /// </summary>
    public interface IEventTransaction :
        IDisposable
    {
        /// <summary>
        /// Gets the type of this transaction.
        /// </summary>
        TransactionType TransactionType { get; }
    }
}
