/*
 * Builds the firmware control for a connected wired aid and chooses the next wired state from the
 * outcome. The read-in-progress flag is raised before the build, and the finally block clears it
 * on every exit from the try. In a live fitting, a mismatched aid, a build error or a
 * discovery-only fitting leads to the delay state with the fitting status updated, while a fitting
 * that needs parameters goes to the reconnection controller state. Outside a live fitting, a built
 * control leads to controller creation and a build error aborts the fitting.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using static System.FormattableString;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{

#pragma warning restore SA1600 // ElementsMustBeDocumented

    /// <summary>
    /// <see cref="IWiredDeviceState" />
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.StateMachines.DeviceStatus.WiredDeviceState" />
    public class WiredCreateFirmwareControlState : WiredDeviceState
#pragma warning restore SA1600 // ElementsMustBeDocumented
    {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredCreateFirmwareControlState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        public WiredCreateFirmwareControlState(IWiredDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Enters the state.
        /// </summary>
        /// <returns>
        /// The state that should be entered next.  A <see langword="null" /> value should be returned if no further state
        /// transitions are necessary.
        /// </returns>
        /// <exception cref="System.Exception">If an issue occurs connecting to the hearing aid.</exception>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "All exceptions need to be handled to allow the state machine to handle the disconnect.")]
        public override async Task<IWiredDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            var connectionActivityReporter = DeviceModel.GetDeviceModelComponent<IReportConnectionActivity>();
            try
            {
                connectionActivityReporter.SetReadInProgress(true);
                // The rest of the method reads FirmwareControl, LiveFittingInfo and
                // FirmwareConfigurationVersion from the device model, so they are only meaningful
                // after this call completes.
                await DeviceModel.CreateFWControlAsync().ConfigureAwait(false);
                
                // This check comes before any success handling, so a mismatched aid in a live
                // fitting never reaches the controller states.
                if (DeviceModel.IsInLiveFitting && DeviceModel.LiveFittingInfo.WrongDeviceConnected)
                {
                    // Wrong hearing aid is connected, set the status and allow the
                    // reconnection manager to attempt to reconnect to the correct device.
                    Log.Debug(Invariant($"{DeviceModel.LoggingIdentity}: Firmware control created but hearing aid does not match the original aid for this fitting."), null);
                    connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
                    return new DelayBeforeNextWiredState(StateMachine);
                }

                Log.Debug(Invariant($"{DeviceModel.LoggingIdentity}: Firmware control created successfully"), null);
                // Either the control exists and the fitting type needs no controller, or this is a
                // firmware update whose virtual aid differs in configuration version; the second
                // case does not require FirmwareControl to be set.
                if ((DeviceModel.FirmwareControl != null && StateMachine.CommunicationsManager.FittingType.FittingIsValidWithoutHearingAidController()) ||
                    (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware &&
                    DeviceModel.VirtualHearingAid != null &&
                    !DeviceModel.FirmwareConfigurationVersion.Equals(DeviceModel.VirtualHearingAid.FirmwareConfigurationVersion)))
                {
                    // Discovery only, no need to read the parameters
                    // returned device data so return to wait for additional connections
                    if (DeviceModel.IsInLiveFitting)
                    {
                        // The recovery message is shown once, and the flag is cleared so a later
                        // pass does not show it again.
                        if (StateMachine.NotifyIfRecoveredFromDisconnect)
                        {
                            StateMachine.CommUI.DisplayRecoverySucceeded(StateMachine.Side);
                            StateMachine.NotifyIfRecoveredFromDisconnect = false;
                        }
                        connectionActivityReporter.SetReadInProgress(false);
                        connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.ConnectedInFitting);
                    }
                    return new DelayBeforeNextWiredState(StateMachine);
                }

                // In a live fitting that needs parameters, the controller is rebuilt through the
                // reconnection state, whose error handling keeps the fitting alive instead of
                // aborting it.
                if (DeviceModel.IsInLiveFitting)
                {
                    return new WiredCreateHACForReconnectionState(StateMachine);
                }

                // If FirmwareControl is still null outside a live fitting, no branch is taken and
                // control falls through to the delay state.
                if (DeviceModel.FirmwareControl != null)
                {
                    return new WiredCreateHACState(StateMachine);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the state machine's transitions without changing the fitting
                // status.
                return null;
            }
            catch (Exception ex)
            {
                Log.Error(Invariant($"{DeviceModel.LoggingIdentity}: Error occurred creating the firmware control"), ex);
                // A live fitting only falls back to disconnected mode here, so the reconnection
                // logic can retry later.
                if (DeviceModel.IsInLiveFitting)
                {
                    connectionActivityReporter.UpdateFittingConnectionStatus(FittingConnectionStatus.LiveDisconnectedMode);
                }
                else
                {
                    // Outside a live fitting, the error aborts the fitting, and returning null
                    // ends the transitions.
                    await StateMachine.AbortFittingAsync(ex, false, 
                        DeviceModel.HasUserBeenNotifiedOfFailedInitializationState)
                        .ConfigureAwait(false);
                    return null;
                }
            }
            finally
            {
                // This also covers the early returns and the cancellation path, which do not clear
                // the flag themselves.
                connectionActivityReporter.SetReadInProgress(false);
            }

            // This is reached after a live-fitting error or when no earlier branch matched.
            return new DelayBeforeNextWiredState(StateMachine);
        }
        #endregion
    }
}
