using System;
using System.Threading.Tasks;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// This class provides the functionaltiy of a 
    /// disposable option, which calls an async 
    /// method when disposed.
    /// </summary>
    public class AsyncDisposableTransaction : IAsyncDisposable
    {
        /// <summary>
        /// Awaited only when the transaction is disposed; the callback runs once per DisposeAsync
        /// call.
        /// </summary>
        private readonly Func<Task> _callbackAsync;
        #region Constructor Region
        /// <summary>
        /// Constructor that intakes the asynccallback for disposal
        /// </summary>
        public AsyncDisposableTransaction(Func<Task> callbackAsync)
        {
            _callbackAsync = callbackAsync ?? throw new ArgumentNullException(nameof(callbackAsync));
        }
        #endregion
        #region Public Methods
        public ValueTask DisposeAsync()
        {
            // The callback starts here, at dispose time, and the returned task is wrapped so await
            // using observes its completion and exceptions.
            return new ValueTask(_callbackAsync());
        }
        #endregion

    }
}
