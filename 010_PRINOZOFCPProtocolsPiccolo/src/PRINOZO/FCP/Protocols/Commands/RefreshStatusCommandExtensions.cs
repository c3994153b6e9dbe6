using System;
using System.Threading;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Commands
{
    /// <summary>
    /// Extensions for <see cref="IRefreshStatusCommand"/>.
    /// </summary>
    public static class RefreshStatusCommandExtensions
    {
        /// <summary>
        /// The not busy status retry delay.
        /// </summary>
        private const double InitialDelayMs = 10;

        /// <summary>
        /// The not-busy status retry delay Growth factor.
        /// </summary>
        private const double DelayGrowthFactor = 1.5;

        /// <summary>
        /// Creates an Action that calls RefreshStatus after execution of the passed in Action.
        /// </summary>
        /// <param name="refreshStatusCommand">The refresh status command caller.</param>
        /// <param name="action">The action to execute.</param>
        /// <returns>The wrapped Action that will call refresh status.</returns>
        public static Action WrapActionWithRefresh(this IRefreshStatusCommand refreshStatusCommand, Action action)
        {
            action.ThrowIfNull(nameof(action));
            refreshStatusCommand.ThrowIfNull(nameof(refreshStatusCommand));
            // Delegate combination runs the action first and RefreshStatus after it; if the action
            // throws, the refresh does not run.
            return action + refreshStatusCommand.RefreshStatus;
        }

        /// <summary>Waits until the device is reporting it is not busy.</summary>
        /// <param name="refreshStatusCommand">The refresh status command.</param>
        /// <param name="busyStatus">The busy status.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="deviceQueue">The device queue.</param>
        public static void WaitForNotBusy(this IRefreshStatusCommand refreshStatusCommand, IBusyStatus busyStatus, TimeSpan timeout, ITaskQueue deviceQueue)
        {
            // This blocks the calling thread until the queued wait finishes or times out.
            WaitForNotBusyAsync(refreshStatusCommand, busyStatus, timeout, deviceQueue).AwaitSynchronously();
        }

        /// <summary>
        /// Waits until the device is reporting it is not busy.
        /// </summary>
        /// <param name="refreshStatusCommand">The refresh status command.</param>
        /// <param name="busyStatus">The busy status.</param>
        /// <param name="timeout">Time span in milliseconds after which the wait should give up.</param>
        /// <param name="deviceQueue">The device queue to run the asynchronous task on.</param>
        public static System.Threading.Tasks.Task WaitForNotBusyAsync(this IRefreshStatusCommand refreshStatusCommand, IBusyStatus busyStatus, TimeSpan timeout, ITaskQueue deviceQueue)
        {
            // The whole polling loop runs as one item on the device queue, so other work queued on
            // it waits until the loop finishes.
            return deviceQueue.RunTaskAsync(() =>
            {
                double retryMilliseconds = InitialDelayMs;
                DateTime retryBeginTime = DateTime.UtcNow;

                do
                {
                    // Status is refreshed before each check, so the busy flag read below is
                    // current.
                    refreshStatusCommand.RefreshStatus();

                    if (!busyStatus.IsBusy)
                    {
                        return;
                    }

                    // The delay grows by half each time: 10, 15, 22.5, 33.75 ms and so on.
                    Thread.Sleep(TimeSpan.FromMilliseconds(retryMilliseconds));
                    retryMilliseconds *= DelayGrowthFactor;
                }
                while ((DateTime.UtcNow - retryBeginTime) < timeout);

                throw new TimeoutException(FormattableString.Invariant($"Aid has been busy for longer than {timeout.TotalSeconds} seconds. Aborting."));
            });
        }
    }
}
