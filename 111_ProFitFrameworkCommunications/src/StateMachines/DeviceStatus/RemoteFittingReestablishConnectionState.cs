using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="RemoteFittingReestablishConnectionState"/> is <see cref="DeviceStatusState"/> that represents the state connection process to
    /// re-establish connection with the receiver on the local computer during a remote fitting.
    /// </summary>
    public class RemoteFittingReestablishConnectionState : WirelessDeviceState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteFittingReestablishConnectionState"/> class.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public RemoteFittingReestablishConnectionState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }
        #endregion

        #region Public Overrides
        /// <summary>
        /// Enters the state asynchronously.
        /// </summary>
        /// <param name="cancellationToken">A <see cref="CancellationToken"/> that allows this operation to be cancelled.</param>
        /// <returns>Returns a <see cref="Task{T}"/> that represents the asynchronous enter operation.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Waiting for the remote connection while a live fitting is being exited would block
            // shutdown, so the machine is stopped first.
            if (DeviceModel.IsExitLiveFittingInProgress)
            {
                // We're exiting, so just stop the state machine and return.
                // This prevents us from blocking and not being able to shutdown the WDSM.
                StateMachine.Stop();
                return null;
            }

            // Cancellation of the wait ends the state machine quietly with no abort and no status
            // change.
            try
            {
                // Wait for the remote fitting to become connected.
                await _remoteDeviceConnectionManager.WaitForRemoteConnectionRestoredAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException)
            {
                // Null tells the state machine there is no next state.
                return null;
            }

            // Restore the remote FW control when the connection is restored.
            await RemoteDeviceModel.RestoreRemoteFirmwareControlAndSyncWithFittingAsync().ConfigureAwait(false);

            // Mark that the connection is restored
            DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>().UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);

            // Firmware control is restored before the status is marked connected, so the fitting
            // is never reported connected without a usable control.
            return new DelayBeforeNextWirelessState(StateMachine);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Null when the device model is not a remote model; this state assumes it runs only for
        /// remote fittings.
        /// </summary>
        private IRemoteDeviceModel RemoteDeviceModel
        {
            get
            {
                return DeviceModel as IRemoteDeviceModel;
            }
        }

        /// <summary>
        /// Null when the connection manager is not a remote manager, in which case the wait above
        /// would throw a null reference.
        /// </summary>
        private IRemoteDeviceConnectionManager _remoteDeviceConnectionManager
        {
            get
            {
                return DeviceModel.DeviceConnectionManager as IRemoteDeviceConnectionManager;
            }
        }
        #endregion
    }
}
