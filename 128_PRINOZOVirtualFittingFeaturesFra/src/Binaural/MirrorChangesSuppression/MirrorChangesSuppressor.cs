/*
 * Suppresses mirror changes while any transaction is open by counting open transactions. Beginning
 * one raises a counter atomically, and disposing its handle lowers it. The flag reads the counter.
 */
using System;
using System.Threading;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;

namespace PRINOZO.VirtualFitting.Binaural.Framework.MirrorChangesSuppression
{
    /// <inheritdoc />
    public class MirrorChangesSuppressor : IMirrorChangesSuppressor
    {
        /// <summary>
        /// Changed only through Interlocked, so concurrent begins and disposals do not lose counts.
        /// </summary>
        private int _transactionsInProgress;

        /// <inheritdoc />
        public IDisposable BeginSuppressMirrorChangesTransaction()
        {
            // Transactions nest: suppression lasts until every returned handle has been disposed.
            Interlocked.Increment(ref _transactionsInProgress);

            // The handle's disposal undoes exactly the increment above.
            return new DisposableTransaction(() => Interlocked.Decrement(ref _transactionsInProgress));
        }

        /// <inheritdoc />
        public bool AreMirrorChangesSuppressed => _transactionsInProgress > 0;
    }
}
