/*
 * Builds the firmware control for a connected wired aid and turns it into full discovery data.
 * EnterAsync runs a TaskCreateFirmwareControlOnly through the shared task runner, under a token
 * linked to both the state machine's cancellation and the connection's cancellation. On success it
 * publishes full discovery data and stores the firmware control on the state machine. It may also
 * start background logging of the aid's exception log, and then it moves to the discovery delay.
 * On failure it publishes Unsupported limited data, or it hands over to
 * DiscoveredAidDisconnectedState when an exception leaves the connection closed or gone.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Communications.Connection;
using ProFit.DataTracking;

namespace ProFit.Framework.Communications.StateMachines.WiredDiscovery
{
    public class WiredCreateFirmwareControlState : WiredDiscoveryState
    {
        /// <summary>
        /// Passed in by EstablishWiredConnectionState; defaults to the common logger.
        /// </summary>
        private readonly IHearingAidExceptionLogger _hearingAidExceptionLogger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WiredCreateFirmwareControlState" /> class.
        /// </summary>
        /// <param name="stateMachine">The state machine.</param>
        /// <param name="hearingAidExceptionLogger"></param>
        public WiredCreateFirmwareControlState(IWiredDiscoveryStateMachineWithDeviceData stateMachine, IHearingAidExceptionLogger hearingAidExceptionLogger = null)
            : base(stateMachine)
        {
            _hearingAidExceptionLogger = hearingAidExceptionLogger ?? HearingAidExceptionLogger.Common;
        }

        /// <summary>
        /// Called when [enter].
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to cancel task in background thread.</param>
        public override async Task<IWiredDiscoveryState> EnterAsync(CancellationToken cancellationToken)
        {
            // Null, for example, when the connection created earlier could not be cast to a ProFit
            // wired connection.
            if (StateMachine.CurrentConnection == null)
            {
                // Returning null ends the run loop when cancelled; otherwise discovery starts over
                // from detection.
                return cancellationToken.IsCancellationRequested ? null : new DetectWiredDeviceState(StateMachine);
            }

            var wiredDataFactory = new WiredAidDiscoveryDataFactory();
            // Cancels when either the discovery run is stopped or the connection's own token
            // fires, whichever comes first.
            var linkedSource =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                    StateMachine.CurrentConnection.CancellationToken);
            try
            {
                var createFirmwareControlTask =
                    new TaskCreateFirmwareControlOnly(StateMachine.Side,
                        StateMachine.CurrentConnection);
                // Finishing the await is not success by itself; the status and exception are
                // checked next.
                await TaskRunner.ExecuteTaskAsync(createFirmwareControlTask, linkedSource.Token).ConfigureAwait(false);

                if (createFirmwareControlTask.Status ==
                    CommunicationsTaskStatus.SuccessfullyCompleted && createFirmwareControlTask.Exception == null)
                {
                    // A cancel that arrives after the task finished still discards the result and
                    // leads to the Unsupported path below.
                    if (!linkedSource.Token.IsCancellationRequested)
                    {
                        IWiredAidDiscoveryData FD = await wiredDataFactory
                            .CreateFullDiscoveryDataAsync(StateMachine.CurrentProgrammableDevice,
                                StateMachine.CurrentConnection, createFirmwareControlTask.FirmwareControl, Log).ConfigureAwait(false);

                        // The null-conditional makes the comparison false when there is no
                        // connection; a version that converts to 0 equals UInt32.MinValue and only
                        // triggers this log message.
                        if (StateMachine.CurrentConnection?.FirmwareConfigurationVersion.AsInt64() == UInt32.MinValue)
                        {
                            //Lets report the SN too - this should only be an issue during development as we need the PI to recover the product.
                            var message = $"Aid connected to {StateMachine.Side} cable has firmware configuration 0.0.0.0.0 (SN: {FD.SerialNumber}); did you forget to run Product Initializer?";
                            Log.Info(nameof(WiredCreateFirmwareControlState), message);
                        }

                        // Replaces the limited data published by EstablishWiredConnectionState
                        // with full data for this side.
                        StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, FD);

                        // Kept on the state machine so that DisposeDiscoveredAidData can dispose
                        // it later.
                        StateMachine.CurrentFirmwareControl = createFirmwareControlTask.FirmwareControl;

                        // Background exception logging starts only when the connection exposes an
                        // exception log.
                        if (StateMachine.CurrentConnection?.HearingAidExceptionLog != null)
                        {
                            _hearingAidExceptionLogger.LogStartFittingHearingAidExceptionsInBackground(StateMachine.CurrentConnection.HearingAidExceptionLog, FD.MarketedHearingAidConfiguration, FD.SerialNumber, FD.AidSide, StateMachine.CurrentConnection.FirmwareVersion, FD.PairedAidWirelessIdentity?.AidPairingId);
                        }
                        return new DelayBeforeNextDiscoveryState(StateMachine);
                    }
                }

                // Reached when the task did not succeed or the run was cancelled; the task's
                // exception may be null here.
                Log.Error(nameof(WiredCreateFirmwareControlState), "Failed to create firmware control.",
                    createFirmwareControlTask.Exception);
            }
            catch (Exception ex)
            {
                Log.Error(nameof(WiredCreateFirmwareControlState), ex.Message, ex);
                // Only a missing or closed connection counts as a disconnect; any other exception
                // falls through to the Unsupported data below.
                if(StateMachine.CurrentConnection == null || StateMachine.CurrentConnection.IsClosed)
                    return new DiscoveredAidDisconnectedState(StateMachine);
            }
            finally
            {
                // Runs for the early returns too, so the linked source is released on every path.
                linkedSource.Dispose();
            }

            // Unlike the Unrecognized case in the previous state, the current connection is kept
            // and passed in.
            IWiredAidDiscoveryData errorDiscoveryData = wiredDataFactory.CreateLimitedDiscoveryData(
                StateMachine.CurrentProgrammableDevice, AidDiscoveryStatus.Unsupported,
                StateMachine.CurrentConnection, Log);
            StateMachine.CommunicationsManager.SetWiredAidDiscoveryData(StateMachine.Side, errorDiscoveryData);

            // Failure and success both continue to DelayBeforeNextDiscoveryState; only the
            // published status differs.
            return new DelayBeforeNextDiscoveryState(StateMachine);
        }
    }
}
