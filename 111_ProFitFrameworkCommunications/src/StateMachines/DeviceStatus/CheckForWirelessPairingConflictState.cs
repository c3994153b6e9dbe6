/*
 * Checks whether the ear-to-ear wireless pairing of one side's device conflicts with the current
 * fitting, resolves the conflict and then moves on to SetWirelessPropertiesState. EnterAsync first
 * classifies the pairing through DetermineE2EPairing and may prompt the user through CommUI. When
 * the sides are not paired together, it may then disable scatternet on every device and pair left
 * with right through the opposite-side pairing services. Every abort path stops the fitting,
 * cancels and disposes the synchronization source passed in at construction, and returns null.
 * Only the path that runs to the end signals the shared pairing synchronization event.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing;
using PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Implementation;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Exceptions;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Communications.TasksAndTaskRunner;
using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
using ProFit.Framework.Components;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    public class CheckForWirelessPairingConflictState : WirelessDeviceState
    {
        /// <summary>
        /// Cancelled and disposed on every abort path. Its token also bounds the scatternet tasks,
        /// and when the source is null they run with no token.
        /// </summary>
        private readonly CancellationTokenSource _synchronizationCancellationSource;
        /// <summary>
        /// Passed through to GetGattCharacteristicAsync; it is null unless the caller supplies one.
        /// </summary>
        private readonly IGattCharacteristicFactory _factoryOverride;

        public CheckForWirelessPairingConflictState(
            IWirelessDeviceStateMachine stateMachine,
            CancellationTokenSource synchronizationCancellationSource,
            IGattCharacteristicFactory gattCharacteristicFactoryOverride = null)
            : base(stateMachine)
        {
            _synchronizationCancellationSource = synchronizationCancellationSource;
            _factoryOverride = gattCharacteristicFactoryOverride;
        }

        public async override Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // A firmware update skips every pairing check and goes straight on, without signalling
            // the synchronization event.
            if (StateMachine.CommunicationsManager.FittingType == FittingType.UpdateFirmware)
            {
                return new SetWirelessPropertiesState(StateMachine);
            }

            // Stays true unless the conflict prompt below decides otherwise.
            var continueFitting = true;

            var countdownEvent = StateMachine.DevicePairingSynchronizationEvent;

            // Device model of the side opposite this state machine's own device.
            var otherSideDeviceModel = StateMachine.ProgrammerModel.DeviceModels[DeviceModel.Side.GetOtherSide()];

            // The side handed to the pairing check and to the prompt comes from the session's
            // fitting side, resolved with the predicate that a device model carries a marketed
            // hearing-aid configuration.
            var fittingSide = StateMachine.ProgrammerModel.DeviceModels
                .ViewFrom(StateMachine.CommunicationsManager.FittingSide)
                .GetTrueSide(deviceModel => deviceModel.MarketedHearingAidConfiguration != null);

            var e2ePairingResult = await DetermineE2EPairing(fittingSide).ConfigureAwait(false);

            Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Pairing result: {e2ePairingResult}"), null);

            // Results not listed here (NotApplicable, NeitherPaired, LeftAndRightPairedTogether
            // and MonaurallyNotPaired) skip the prompt and leave continueFitting true.
            switch (e2ePairingResult)
            {
                case E2EPairingResult.LeftPairedRightNotPaired:
                case E2EPairingResult.LeftNotPairedRightPaired:
                case E2EPairingResult.LeftAndRightPairedNotTogether:
                case E2EPairingResult.MonaurallyPaired:
                case E2EPairingResult.MonaurallyPairedBinauralSession:
                case E2EPairingResult.MonaurallyNotPairedBinauralSession:

                    // True when the other side is in a live fitting or its connection status
                    // reports it in fitting. The same flag flips the meaning of the prompt answer
                    // below.
                    var otherSideNotInFitting = otherSideDeviceModel.IsInLiveFitting || otherSideDeviceModel.FittingConnectionStatusProvider.FittingConnectionStatus.IsInFitting();

                    if (!otherSideNotInFitting && StateMachine.CommUI.StartFittingContinuationType != null)
                    {
                        continueFitting = true;

                        // If the user presses Continue Fitting from the initializing screen for a monaural fitting, the wireless pairing conflict dialog would be shown again.
                        // To avoid that we will sort-circuit the logic below if we're doing a monaural continuation.  We don't support BTE to CROS bi-monaural yet.
                        Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Starting a continuation fitting, skipping wireless pairing conflict prompt."), null);
                        break;
                    }

                    // The scope is held only while the prompt is open, and disposal releases it
                    // even if the prompt throws.
                    using (StateMachine.CommUI.AcquirePauseConnectTimeoutScope())
                    {
                        var proceed = StateMachine.CommUI.PromptToResolveWirelessPairingConflicts(e2ePairingResult, otherSideNotInFitting, fittingSide);
                        // Worked cases: with the flag false, proceed true gives continueFitting
                        // true. With the flag true, proceed true gives false, so the fitting
                        // aborts.
                        continueFitting = otherSideNotInFitting ? !proceed : proceed;
                    }

                    break;
            }

            if (!continueFitting)
            {
                await StateMachine.AbortFittingAsync(null, true, true).ConfigureAwait(false);
                // Cancelling before Dispose lets any work holding this source's token see the
                // cancellation.
                _synchronizationCancellationSource?.Cancel();
                _synchronizationCancellationSource?.Dispose();
                return null;
            }

            // Pairing work runs only when the sides are not already paired together and the other
            // side has firmware control.
            if (e2ePairingResult != E2EPairingResult.LeftAndRightPairedTogether && otherSideDeviceModel.FirmwareControl != null)
            {
                var deviceModels = StateMachine.ProgrammerModel.DeviceModels;
                // One opposite-side pairing service per side. A side's entry is null when it has
                // no firmware control or lacks the component.
                var pairingServices = deviceModels.Convert(x => x.FirmwareControl?.GetComponent<IOppositeSidePairingService>());

                // Pairing is attempted only when the converted pair reports Binaural as its
                // supported side.
                var continueWireless = pairingServices.SupportedSide == FittingSide.Binaural;

                if (continueWireless)
                {
                    // If left is already paired with right, nothing more is needed and the block
                    // below is skipped.
                    continueWireless = !(await pairingServices.Left.IsPairedWithAsync(pairingServices.Right).ConfigureAwait(false));
                }
                if (continueWireless)
                {
                    // True when any device model uses a ZenvaTec or Windows Bluetooth programmer.
                    var allRemoteProgrammers =
                        deviceModels.Any(x =>
                            x.ProgrammerModel.ProgrammerInformation.ProgrammerType == ProgrammerType.ZenvaTec ||
                            x.ProgrammerModel.ProgrammerInformation.ProgrammerType == ProgrammerType.WindowsBluetooth);

                    // True when any device model's CROS device type is Zenrovio.
                    var allCrosDevices =
                        deviceModels.Any(x =>
                            x.MarketedHearingAidConfiguration.CrosDeviceType == CrosDeviceType.Zenrovio);

                    // True only when every pairing service is an OppositeSidePairingService
                    // holding a little-endian identity resolving key.
                    var allMacMiniIrk =
                        pairingServices.All(x =>
                            x is OppositeSidePairingService p &&
                            p.LittleEndianIdentityResolvingKey != null);

                    // With a remote or Windows Bluetooth programmer, non-Zenrovio CROS devices need
                    // an identity resolving key from every pairing service, otherwise the fitting
                    // aborts with that error.
                    if (allRemoteProgrammers == true && allCrosDevices == false && allMacMiniIrk == false)
                    {
                        InvalidOperationException irkEx =
                            new InvalidOperationException(
                                "One or more OppositeSidePairingService is missing the IdentityResolvingKey. Unable to perform pairing.");

                        await StateMachine.AbortFittingAsync(irkEx, true, false).ConfigureAwait(false);
                        _synchronizationCancellationSource?.Cancel();
                        _synchronizationCancellationSource?.Dispose();
                        return null;
                    }

                    // The scatternet step runs only for a local, non-ZenvaTec Bluetooth E2E
                    // pair whose connection wraps a BLE device connection.
                    if (DeviceModel is IWirelessDeviceModel wirelessDevice &&
                        wirelessDevice.IsPartOfBluetoothE2EFittingPair &&
                        DeviceModel.ProgrammerModel.IsAnyRemoteFittingProgrammer == false &&
                        DeviceModel.ProgrammerModel.ProgrammerInformation.ProgrammerType != ProgrammerType.ZenvaTec &&
                        DeviceModel.DeviceConnectionManager.DeviceConnection is ProFitBluetoothConnection conn &&
                        conn.InnerConnection is IBleDeviceConnection ble)
                    {
                        // A null characteristic is taken to mean the device dropped off, and the
                        // fitting aborts.
                        var gatt = await ble.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>(_factoryOverride).ConfigureAwait(false);

                        if (gatt == null)
                        {
                            Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} The scatternet characteristic was null, the device disconnected."), null);

                            BLEDeviceCommunicationException disconnect = new BLEDeviceCommunicationException(
                                $"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} The scatternet characteristic was null, the device disconnected.");

                            await StateMachine.AbortFittingAsync(disconnect, true, false).ConfigureAwait(false);
                            _synchronizationCancellationSource?.Cancel();
                            _synchronizationCancellationSource?.Dispose();
                            return null;
                        }

                        // Scatternet is switched off only when the characteristic lists Enabled
                        // among its supported states.
                        if (gatt.SupportedStates.Contains(ScatternetState.Enabled))
                        {
                            // Creates one TaskSetScatternetState per device model, run
                            // concurrently through the task runner. WhenAll waits for all of them
                            // and surfaces any failure.
                            var promises = StateMachine.ProgrammerModel.DeviceModels.Select(async x =>
                            {
                                var task = new TaskSetScatternetState(
                                    x.Side,
                                    ScatternetState.Disabled,
                                    null);
                                // Without a synchronization source the task runs with
                                // CancellationToken.None.
                                await TaskRunner.ExecuteTaskAsync(task, _synchronizationCancellationSource?.Token ?? default).ConfigureAwait(false);
                            });

                            await Task.WhenAll(promises).ConfigureAwait(false);
                        }
                    }

                    // A failed pairing shows the CROS pairing-failed dialog and then aborts the
                    // same way as a declined prompt.
                    if (!await pairingServices.Left.TryPairWithAsync(pairingServices.Right).ConfigureAwait(false))
                    {
                        Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Wireless pairing failed."), null);
                        StateMachine.CommUI.ShowCrosPairFailedDialog();
                        await StateMachine.AbortFittingAsync(null, true, true).ConfigureAwait(false);
                        _synchronizationCancellationSource?.Cancel();
                        _synchronizationCancellationSource?.Dispose();
                        return null;
                    }

                    Log.Info(
                        FormattableString.Invariant($"{deviceModels.Left.LoggingIdentity}: {FittingSide.Left} was paired successfully with {deviceModels.Right.LoggingIdentity}: {FittingSide.Right}."),
                        null);
                }

                Log.Info(FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Pairing not needed."), null);
            }

            // The event is signalled under a lock on itself, so this call is serialized with any
            // other code that locks the same object.
            if (countdownEvent != null)
            {
                lock (countdownEvent)
                {
                    countdownEvent.Signal();
                }
            }

            return new SetWirelessPropertiesState(StateMachine);
        }

        /// <summary>
        /// Classifies ear-to-ear pairing from each side's IsPairedAsync, adding IsPairedWithAsync
        /// for binaural fittings. A monaural fitting is judged by the fitted side's status and by
        /// whether CommUI reports a binaural session.
        /// </summary>
        private async Task<E2EPairingResult> DetermineE2EPairing(FittingSide fittingSide)
        {
            var deviceModels = StateMachine.ProgrammerModel.DeviceModels;

            // Returns NotApplicable when no device model's connectivity capabilities include
            // hearing-aid-to-hearing-aid wireless pairing.
            if (deviceModels.Convert(x => x.MarketedHearingAidConfiguration?.ConnectivityCapabilities)
                .Any(c => c.Value.HasFlag(ConnectivityCapabilities.WirelessHearingAidToHearingAidPairing)) == false)
            {
                return E2EPairingResult.NotApplicable;
            }

            var pairingServices = deviceModels.Convert(x => x.FirmwareControl?.GetComponent<IOppositeSidePairingService>());

            // A side without a pairing service counts as not paired, and IsPairedAsync is not
            // called for it.
            var leftIsPaired = pairingServices.Left != null && await pairingServices.Left.IsPairedAsync().ConfigureAwait(false);
            var rightIsPaired = pairingServices.Right != null && await pairingServices.Right.IsPairedAsync().ConfigureAwait(false);

            // Example: left paired and right not gives LeftPairedRightNotPaired. When both are
            // paired, IsPairedWithAsync tells paired together from paired apart.
            if (fittingSide == FittingSide.Binaural)
            {
                if (!leftIsPaired && !rightIsPaired)
                {
                    return E2EPairingResult.NeitherPaired;
                }
                else if (!leftIsPaired)
                {
                    return E2EPairingResult.LeftNotPairedRightPaired;
                }
                else if (!rightIsPaired)
                {
                    return E2EPairingResult.LeftPairedRightNotPaired;
                }
                else
                {
                    return (await pairingServices.Left.IsPairedWithAsync(pairingServices.Right).ConfigureAwait(false)) ?
                        E2EPairingResult.LeftAndRightPairedTogether : E2EPairingResult.LeftAndRightPairedNotTogether;
                }
            }

            // For a monaural fitting only the fitted side's status counts; the other side is
            // ignored.
            var crosDeviceIsPaired = fittingSide == FittingSide.Left ? leftIsPaired : rightIsPaired;
            var isMonaurallyPairedBinauralSession = false;

            var crosDeviceType = DeviceModel.MarketedHearingAidConfiguration.CrosDeviceType;

            // The binaural-session variants apply only while CommUI is in a fitting session whose
            // supported side is Binaural.
            if (StateMachine.CommUI.IsInFittingSession)
            {
                isMonaurallyPairedBinauralSession = StateMachine.CommUI.SupportedSide == FittingSide.Binaural;
            }

            // We have been asked in the past to not pair iPHAP.
            if (crosDeviceType == CrosDeviceType.Complementary)
            {
                // This check comes before the paired check and reads this state machine's own
                // device. A Complementary CROS device therefore always yields NeitherPaired, which
                // skips the prompt in EnterAsync.
                return E2EPairingResult.NeitherPaired;
            }

            if (crosDeviceIsPaired)
            {
                return isMonaurallyPairedBinauralSession ?
                        E2EPairingResult.MonaurallyPairedBinauralSession :
                        E2EPairingResult.MonaurallyPaired;
            }

            return isMonaurallyPairedBinauralSession ?
                     E2EPairingResult.MonaurallyNotPairedBinauralSession :
                     E2EPairingResult.MonaurallyNotPaired;
        }
    }
}
