using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="WirelessCreateHACState"/> is <see cref="DeviceStatusState"/> that
    /// represents the create hearing aid controller step in the connect process.
    /// </summary>
    public class WirelessCreateHACState : WirelessDeviceState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WirelessCreateHACState"/> class used for all
        /// connections that are not re-establishment of communication during a live fitting.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public WirelessCreateHACState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Enters the state asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows this operation to be cancelled.</param>
        /// <returns>Returns a <see cref="Task{T}"/> that represents the asynchronous enter operation.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Unlike the reconnection variant, success here sets no connection status and shows no
            // recovery message.
            IReportConnectionActivity connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetReadInProgress(true);
                await DeviceModel.CreateMHACAsync().ConfigureAwait(false);
                return new DelayBeforeNextWirelessState(StateMachine);
            }
            catch (Exception exception)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Exception when creating the HAC."), exception);
                // An unrecoverable controller failure aborts the fitting; the user is shown an
                // error only if already notified of the failed state.
                if (DeviceModel.HearingAidInitializationState == HearingAidInitializationState.MhacCreationFailed)
                {
                    await StateMachine.AbortFittingAsync(exception, abortBothSides: false, hasUserBeenNotified: DeviceModel.HasUserBeenNotifiedOfFailedInitializationState).ConfigureAwait(false);

                    // It's unrecoverable error.  Just exit state machine.
                    return null;
                }
            }
            finally
            {
                connectionActivityReporter.SetReadInProgress(false);
            }

            // Recoverable failures return the device to disconnected so reconnection can retry.
            return new WirelessDeviceDisconnectedState(StateMachine);
        }
        #endregion
    }
}
