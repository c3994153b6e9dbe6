using System;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Interfaces;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    /// <summary>
    /// <see cref="WirelessCreateFirmwareControlState"/> is <see cref="DeviceStatusState"/> that
    /// represents the create firmware control step in the connect process.
    /// </summary>
    public class WirelessCreateFirmwareControlState : WirelessDeviceState
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="WirelessCreateFirmwareControlState"/> class.
        /// </summary>
        /// <param name="stateMachine">The <see cref="IWirelessDeviceStateMachine"/> that is using this <see cref="DeviceStatusState"/>.</param>
        public WirelessCreateFirmwareControlState(IWirelessDeviceStateMachine stateMachine)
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
            // Read-in-progress is set for the whole creation, since usage reads can take a while,
            // and is always cleared in the finally block.
            IReportConnectionActivity connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                // We need to report that we are reading from the device.  In some instances
                // it takes a while to get the usage information.
                connectionActivityReporter.SetReadInProgress(true);
                await DeviceModel.CreateFWControlAsync().ConfigureAwait(false);
                // Legacy products end the state machine with no abort and no further states.
                if (DeviceModel.IsLegacyInspireProduct)
                {
                    string message = Invariant($"{DeviceModel.LoggingIdentity}: Legacy hearing aid detected. Exiting state machine.");
                    Log.Debug(message);
                    return null;
                }
                else
                {
                    Log.Debug(Invariant($"{DeviceModel.LoggingIdentity}: Firmware control created successfully"));
                }

                // In a standalone FW update tier update make sure the fw config at which the FW Control is created
                // matches the fw config used by the actual fitting hearing aid controller - if not it will try to create
                // a new hearing aid controller at a data block it shouldn't be allowed to. This check a bit of a hack but our FTS regression suite
                // for fw update and tier update relies upon it. We could possibly remove the check if we modify the regression suite - see GraniteQC item 27774.
                if (FittingTypeExtensions.FittingIsValidWithoutHearingAidController(StateMachine.CommunicationsManager.FittingType) || 
                    (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware && this.DeviceModel.VirtualHearingAid != null && !DeviceModel.FirmwareConfigurationVersion.Equals(DeviceModel.VirtualHearingAid.FirmwareConfigurationVersion)))
                {
                    // The fitting types that need no hearing aid controller, and firmware updates
                    // at a mismatched configuration, skip controller creation.
                    if (DeviceModel.IsInLiveFitting)
                    {
                        // Letting the user know they are back in business again. We may need to recreate the hearing aid controller too.
                        if (StateMachine.NotifyIfRecoveredFromDisconnect)
                        {
                            // The recovery message is shown once per disconnect; the flag is
                            // cleared so later reconnects stay silent until it is set again.
                            StateMachine.CommUI.DisplayRecoverySucceeded(StateMachine.Side);
                            StateMachine.NotifyIfRecoveredFromDisconnect = false;
                        }

                        connectionActivityReporter.SetReadInProgress(false);
                        connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);
                    }

                    return new DelayBeforeNextWirelessState(StateMachine);
                }
                else if (DeviceModel.IsInLiveFitting)
                {
                    // In some edge case scenarios, we might have had communication issues
                    // while already in LiveFitting fitting due to CommunicationsNegotiation completing later than normal
                    // (e.g. the missing ASIC connection took a while to be removed by the ALE for some reason).  In this case,
                    // the hearing aid controllers are not actually getting made on the Device Comms Manager and we should go
                    // ahead and make them.
                    return new WirelessCreateHACForReconnectionState(StateMachine);
                }
                else if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware ||
                         StateMachine.ProgrammerModel.IsZenrovioRemoteFittingProgrammer)
                {
                    return new WirelessCreateHACState(StateMachine);
                }
                else if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateTier)
                {
                    // Tier updates skip synchronization and naming, and no cancellation source is
                    // passed on.
                    return new CheckForReceiverChangeState(StateMachine, null);
                }
                else if (StateMachine.DevicePairingSynchronizationEvent != null)
                {
                    return new SynchronizationState(StateMachine);
                }
                else
                {
                    return new SetWirelessPropertiesState(StateMachine);
                }
            }
            catch (Exception exception)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Error occurred creating the firmware control"), exception);
                // Only a failed firmware control creation is unrecoverable; any other exception
                // falls through to the disconnected state so reconnection can retry.
                if (DeviceModel.HearingAidInitializationState == HearingAidInitializationState.FwControlCreationFailed)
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

            // Reached only after a recoverable exception; the device is returned to disconnected.
            return new WirelessDeviceDisconnectedState(StateMachine);
        }
        #endregion
    }
}
