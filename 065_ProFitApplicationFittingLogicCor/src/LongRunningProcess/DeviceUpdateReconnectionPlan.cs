using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// A device update reconnect plan that allows 2 attempts at the device (or try forever).
    /// </summary>
    public class DeviceUpdateReconnectionPlan : BaseReconnectHearingAidPlan
    {
        /// <summary>
        /// This side is passed unchanged to both retry functions.
        /// </summary>
        private readonly Side _side;
        private readonly Func<Side, CancellationToken, Task<bool>> _firstRetryFunc;
        private readonly Func<Side, CancellationToken, Task<bool>> _secondRetryFunc;
        /// <summary>
        /// This counts how many retry functions have run in the current reconnect episode; it is
        /// reset when the reconnecting event fires.
        /// </summary>
        private int _recoveryTries;

        /// <summary>
        /// The default duration of what we try and reconnect (if cancellation isn't called).
        /// </summary>
        private const int DefaultReconnectDuration = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceUpdateReconnectionPlan"/> class.
        /// </summary>
        /// <param name="side">
        /// The side we are attempting to reconnect to.
        /// </param>
        /// <param name="firstRetryFunc">
        /// The first retry function.
        /// </param>
        /// <param name="secondRetryFunc">
        /// The second retry function.
        /// </param>
        /// <remarks>
        /// <para>
        /// It is up to the caller to implement the behavioural function so we have a couple of attempts to reconnect.
        /// Note that we will always hit the first retry then the second retry regardless of the 'will succeed' for the 
        /// function.
        /// </para>
        /// <para>
        /// The function also takes the side of the device you are trying to reconnect to.  This is to enable the caller
        /// to make any (hopefully minimal) firmware specific calls in the event we need to. 
        /// </para>
        /// </remarks>
        public DeviceUpdateReconnectionPlan(Side side, Func<Side, CancellationToken, Task<bool>> firstRetryFunc, Func<Side, CancellationToken, Task<bool>> secondRetryFunc)
            : base(TimeSpan.FromSeconds(DefaultReconnectDuration), false, false, false)
        {
            _side = side;
            // Both retry functions are required, and a null one throws at construction.
            _firstRetryFunc = firstRetryFunc.ThrowIfNull(nameof(firstRetryFunc));
            _secondRetryFunc = secondRetryFunc.ThrowIfNull(nameof(secondRetryFunc));
        }

        /// <inheritdoc />
        public override async Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken)
        {
            // Once cancelled, no further retry runs and the status passed in is returned
            // unchanged.
            if (cancellationToken.IsCancellationRequested)
            {
                return (false, fittingConnectionStatus);
            }

            // After both retries have run, this stays true, so the plan goes on asking to
            // reconnect without calling any function.
            var tryNext = true;

            // The first call in an episode always uses the first function and the second call
            // always uses the second, whatever the first one returned.
            if (_recoveryTries == 0)
            {
                _recoveryTries++;
                tryNext = await _firstRetryFunc(_side, cancellationToken);
            }
            else if (_recoveryTries == 1)
            {
                _recoveryTries++;
                tryNext = await _secondRetryFunc(_side, cancellationToken);
            }

            // The reported state is always ReadyButMaybeIncompatible, whatever the retry functions
            // returned.
            return (tryNext, FittingConnectionStatus.ReadyButMaybeIncompatible);
        }

        /// <inheritdoc />
        protected override void OnFiringReconnectingEvent()
        {
            // Each new reconnecting event starts the count again, so both retries run again for
            // every disconnect.
            _recoveryTries = 0;
        }


        /// <inheritdoc />
        public override Task ExecuteReconnectionDelayAsync()
        {
            // There is no wait between attempts, so the next check follows straight away.
            return Task.CompletedTask;
        }
    }
}
