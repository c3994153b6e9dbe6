using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using System.Threading;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation
{
    /// <summary>
    /// Implements the synchronization informer that can manage the process of synchronizing controls against the
    /// feature's Gain adjustment.  
    /// </summary>
    public class VolumeControlSynchronizationInformer : IVolumeControlSynchronizationInformer
    {
        /// <summary>
        /// This is a counter rather than a flag so that nested or overlapping transactions keep
        /// synchronization marked as in progress until the last one is disposed.
        /// </summary>
        public bool SideSynchronizationInProgress => _sycnhronizationInProgress > 0;

        private int _sycnhronizationInProgress = 0;

        /// <summary>
        /// Begins the transaction.
        /// </summary>
        /// <returns>Returns an IDisposable that should be disposed when the syncrhonization has completed.</returns>
        public IDisposable BeginTransaction()
        {
            // The counter is incremented before the disposable is handed out, so the informer
            // reports in-progress as soon as BeginTransaction returns.
            Interlocked.Increment(ref _sycnhronizationInProgress);
            return new DisposableTransaction(EndTransactionCallback);
        }

        private void EndTransactionCallback()
        {
            if (_sycnhronizationInProgress == 0)
            {
                // Each disposal must pair with exactly one BeginTransaction. An extra end throws
                // instead of letting the counter go negative.
                throw new InvalidOperationException("EndTransactionCallback cannot be called when the transaction counter is already 0.  This should not be possible.");
            }

            Interlocked.Decrement(ref _sycnhronizationInProgress);
        }
    }
}
