using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="WirelessCreateHACForReconnectionState"/> is <see cref="DeviceStatusState"/> that
    /// represents the create hearing aid controller step in the connect process.
    /// </summary>
    public class WirelessCreateHACForReconnectionState : WirelessDeviceState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WirelessCreateHACForReconnectionState"/> class used when reestablishing communications
        /// with the Hearing Aid during an active fitting.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public WirelessCreateHACForReconnectionState(IWirelessDeviceStateMachine stateMachine)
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
            // Used only for reconnection during a live fitting, so success also marks the fitting
            // connected again.
            IReportConnectionActivity connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetReadInProgress(true);
                await DeviceModel.CreateMHACAsync().ConfigureAwait(false);
                
                // Letting the user know they are back in business again. We needed to recreate the hearing aid controllers.
                if (StateMachine.NotifyIfRecoveredFromDisconnect)
                {
                    StateMachine.CommUI.DisplayRecoverySucceeded(StateMachine.Side);
                    StateMachine.NotifyIfRecoveredFromDisconnect = false;
                }

                // Cleared before the status update so the device is not reported connected while
                // still showing a read in progress.
                connectionActivityReporter.SetReadInProgress(false);
                connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);
                return new DelayBeforeNextWirelessState(StateMachine);
            }
            catch (Exception exception)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Exception when re-creating the HAC."), exception);
                // Only a failed controller creation aborts the fitting; other exceptions leave the
                // device disconnected so it can reconnect.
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

            // Reached only after a recoverable exception.
            return new WirelessDeviceDisconnectedState(StateMachine);
        }
        #endregion
    }
}
