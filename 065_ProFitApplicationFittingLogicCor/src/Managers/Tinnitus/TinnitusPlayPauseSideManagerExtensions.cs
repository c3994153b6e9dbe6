/*
 * Combines the tinnitus pause transactions of the managers, viewed from the given side, into one
 * transaction whose disposal releases every inner transaction concurrently.
 */
namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using ProFit.Framework.Components;

    public static class TinnitusPlayPauseSideManagerExtensions
    {    
        public static async Task<AsyncDisposableTransaction> GetTinnitusPauseTransactionAsync(this IReadOnlyPair<ITinnitusPlayPauseSideManager> tinnitusPlayPauseManagers, FittingSide onSide)
        {
            var innerTransactions = new Pair<AsyncDisposableTransaction>(null, null);
            // Each result is stored under the side the callback reports, so the release step later
            // reaches every transaction obtained here.
            await tinnitusPlayPauseManagers.ViewFrom(onSide).ForEachSideAsync(async (manager, side) => innerTransactions[side] = await manager.GetTinnitusPauseTransactionAsync(false).ConfigureAwait(false)).ConfigureAwait(false);
            return new AsyncDisposableTransaction(async () =>
            {
                var returnedTasks = new List<Task>();
                // All release tasks start before any of them is awaited.
                innerTransactions.ForEach(t => returnedTasks.Add(t.DisposeAsync().AsTask()));
                await Task.WhenAll(returnedTasks).ConfigureAwait(false);
            });
        }
    }
}
