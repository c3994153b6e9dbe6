/*
 * Opens a detected wired device and decides which discovery step comes next. EnterAsync records
 * the device on the shared state machine, opens it, wraps it in a wired connection and publishes
 * limited discovery data for the side. A Piccolo connection that reports a busy firmware update
 * state is dropped, and detection restarts after a polling interval. Other Piccolo connections go
 * on to firmware control creation, and non-Piccolo ones go to the discovery delay. Any failure
 * publishes Unrecognized data, waits, and restarts detection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Configuration;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using ProFit.DataTracking;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    /// <summary>
    /// Attempts to open a connection to the device
    /// </summary>
    public class EstablishWiredConnectionState : WiredDiscoveryState
    {
        /// <summary>
        /// The device found by detection; it is fixed for the life of this state object and copied
        /// onto the state machine on entry.
        /// </summary>
        private readonly IProgrammableDevice _detectedProgrammableDevice;
        private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="EstablishWiredConnectionState" /> class.
        /// </summary>
        /// <param name="stateMachine"></param>
        /// <param name="programmableDevice"></param>
        /// <param name="hearingAidExceptionLogger"></param>
        public EstablishWiredConnectionState(IWiredDiscoveryStateMachineWithDeviceData stateMachine, IProgrammableDevice programmableDevice, IHearingAidExceptionLogger hearingAidExceptionLogger = null)
            : base(stateMachine)
        {
            _detectedProgrammableDevice = programmableDevice.ThrowIfNull(nameof(programmableDevice));
            // Falls back to the common logger when none is passed; this state only hands it on to
            // the firmware control state.
            _hearingAidExceptionLogger = hearingAidExceptionLogger ?? HearingAidExceptionLogger.Common;
        }

        /// <summary>
        /// Method invoked when we enter this state.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        public override async Task<IWiredDiscoveryState> EnterAsync(System.Threading.CancellationToken cancellationToken)
        {
            var wiredDataFactory = new WiredAidDiscoveryDataFactory();
            // Set before anything can fail, so the Unrecognized data built after a failure still
            // refers to this device.
            StateMachine.CurrentProgrammableDevice = _detectedProgrammableDevice;

            try
            {
                // A cancellation thrown by these checks is an exception like any other, so the
                // general handler below catches it and the Unrecognized path runs.
                cancellationToken.ThrowIfCancellationRequested();
                var physicalCommunication = await _detectedProgrammableDevice.OpenAsync().ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                var connection = await StateMachine.ProgrammerModel.CreateProFitWiredConnectionAsync(physicalCommunication as IWiredDeviceConnection).ConfigureAwait(false);
                // The as-cast leaves CurrentConnection null when the connection is not a ProFit
                // wired one; the null-conditional call below and the null check in the firmware
                // control state cover that case.
                StateMachine.CurrentConnection = connection as IProFitWiredDeviceConnection;

                StateMachine.CurrentConnection?.EnableBatteryStatusPolling(true);

                // Only Piccolo application IDs count as supported; this flag picks both the
                // published status and the next state.
                var isPiccolo = Protocol.IsPiccoloProtocolApplicationId(connection.ApplicationId);

                cancellationToken.ThrowIfCancellationRequested();
                var LD = wiredDataFactory.CreateLimitedDiscoveryData(StateMachine.CurrentProgrammableDevice, isPiccolo ? AidDiscoveryStatus.Supported : AidDiscoveryStatus.Unsupported, StateMachine.CurrentConnection, Log);
                // Published before the DFU check, so the manager holds a Supported or Unsupported
                // entry even when the connection is then dropped.
                StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, LD);

                //If the device is in DFU mode, wait and try again.
                if (isPiccolo)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var dfuStatus = await connection.Protocol.AsPiccoloProtocol().Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1.GetStatusAsync().ConfigureAwait(false);

                    // Only these two DFU states count as busy; any other state lets a Piccolo
                    // device go on to firmware control creation.
                    if (dfuStatus.State == DfuStatesV1.DFU_PROGRAM_EEPROM || dfuStatus.State == DfuStatesV1.DFU_TRANSFER_ERROR)
                    {
                        // Clearing the property first unsubscribes the state machine's
                        // ConnectionDropped handler, so this deliberate drop does not set the
                        // disconnected flag that would force DiscoveredAidDisconnectedState.
                        StateMachine.CurrentConnection = null;
                        connection.Dispose();

                        // Uses the state's token, so a cancel during this wait throws and is
                        // handled by the general catch.
                        await Task.Delay(AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs, cancellationToken).ConfigureAwait(false);

                        Log.Info(nameof(EstablishWiredConnectionState), FormattableString.Invariant($"Read DFU status {dfuStatus.State} for Side: {_detectedProgrammableDevice.Side}, DeviceAddress: {_detectedProgrammableDevice.DeviceAddress}, ProgrammerId: {_detectedProgrammableDevice.ProgrammerId}"));
                        return new DetectWiredDeviceState(StateMachine);
                    }
                }

                // Non-Piccolo devices keep their connection with Unsupported data and go straight
                // to the delay state.
                return isPiccolo ? new WiredCreateFirmwareControlState(StateMachine, _hearingAidExceptionLogger) : new DelayBeforeNextDiscoveryState(StateMachine);
            }
            catch (WiredDeviceI2CNackException)
            {
                // fall through to create the 'not recognized' discovery data below
            }
            catch (Exception ex)
            {
                // I2C NACKs are not logged; every other failure is logged, and both then fall
                // through to the same handling.
                Log.Error(nameof(EstablishWiredConnectionState), ex.Message, ex);
                // fall through to create the 'not recognized' discovery data below
            }

            // The connection is passed as null because after a failure it may never have been
            // created.
            IWiredAidDiscoveryData unrecognizedDiscoveryData = wiredDataFactory.CreateLimitedDiscoveryData(
                StateMachine.CurrentProgrammableDevice, AidDiscoveryStatus.Unrecognized, deviceConnection: null,
                Log);
            StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, unrecognizedDiscoveryData);
            // CancellationToken.None makes this wait run in full even after a cancel; the run loop
            // checks the token once this state returns.
            await Task.Delay(AppConfigSettings.AudiologyCommunicationsPollingIntervalInMs, CancellationToken.None).ConfigureAwait(false);

            return new DetectWiredDeviceState(StateMachine);
        }
    }
}
