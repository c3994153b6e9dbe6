using System;
using System.Threading;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// Ends a transaction on Dispose by running the given action, once, however often Dispose is
    /// called; without an action it ends nothing.
    /// </summary>
    public class DisposableTransaction : IDisposable
    {
        private Action _endTransaction;

        public DisposableTransaction(Action endTransaction = null)
        {
            _endTransaction = endTransaction;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _endTransaction, null)?.Invoke();
        }
    }
}
