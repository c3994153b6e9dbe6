/*
 * Counts open suppression transactions in a shared integer. Suppression is reported while at least
 * one is open, so nested or overlapping transactions work. Suppression ends only after the last of
 * them is disposed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework.SwapFitMobilePresetChangesSuppression
{
    /// <inheritdoc />
    public class SwapFitMobilePresetChangesSuppressor : ISwapFitMobilePresetChangesSuppressor
    {
        private int _transactionsInProgress;

        /// <inheritdoc />
        public IDisposable BeginSuppressSwapFitMobilePresetChangesTransaction()
        {
            // Interlocked makes concurrent increments each count.
            Interlocked.Increment(ref _transactionsInProgress);

            return new DisposableTransaction(() =>
            {
                // Refuses to take the counter below zero when the end callback runs with no
                // transaction open.
                if (_transactionsInProgress == 0)
                {
                    throw new InvalidOperationException("EndTransactionCallback cannot be called when the transaction counter is already 0. This should not be possible.");
                }
                Interlocked.Decrement(ref _transactionsInProgress);
            });
        }

        /// <inheritdoc />
        public bool AreSwapFitMobilePresetChangesSuppressed => _transactionsInProgress > 0;
    }
}
