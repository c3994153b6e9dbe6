/*
 * For a Bluetooth LE device in a binaural fitting, this state checks whether the device is part of
 * a CROS pair and aligns its firmware CROS role with its configuration and the other side's.
 * Factory resets and device updates skip the check. EnterAsync returns the next state: null ends
 * this side's machine, a disconnected state follows a role conversion, and the HAC-creation state
 * follows otherwise. Conversions and reinitialization run as tasks on the shared TaskRunner, and a
 * failed conversion aborts the fitting.
 */
namespace ProFit.Framework.Communications.StateMachines.DeviceStatus
{
    using System.Threading;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.CalteVo.FirmwareServices.CROS;
    using ProFit.Framework.Communications.TasksAndTaskRunner.Tasks;
    using ProFit.Framework.Components;

    public class CheckForCROSFittingState : WirelessDeviceState
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="stateMachine">
        /// The State Machine.
        /// </param>
        public CheckForCROSFittingState(IWirelessDeviceStateMachine stateMachine)
            : base(stateMachine)
        {
        }

        /// <summary>
        /// Invokes the state.
        /// </summary>
        /// <returns>Next state.</returns>
        public override async Task<WirelessDeviceState> EnterAsync(CancellationToken cancellationToken)
        {
            // Only binaural fittings that are neither a factory reset nor a device update get the
            // CROS check; all other cases fall through to the HAC-creation state at the end.
            if (StateMachine.CommunicationsManager.FittingSide == FittingSide.Binaural
                && StateMachine.CommunicationsManager.FittingType != FittingType.ResetToFactorySettings
                && !FittingTypeExtensions.IsDeviceUpdate(StateMachine.CommunicationsManager.FittingType))
            {
                // Check for the CROS indirect fitting.
                if (DeviceModel.MarketedHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.BluetoothLe))
                {
                    // The other side's model is found through the opposite side; if it has no
                    // marketed configuration, no CROS comparison is possible and the HAC-creation
                    // state follows.
                    var otherSideDeviceModel = StateMachine.ProgrammerModel.DeviceModels[DeviceModel.Side.GetOtherSide()];
                    if (otherSideDeviceModel.MarketedHearingAidConfiguration != null)
                    {
                        // Do the CROS fitting type check.
                        CrosDeviceType currentDeviceAccessSideCROSType = DeviceModel.FirmwareControl.GetComponent<ICrosDeviceTypeAccess>().GetCrosDeviceType();
                        // The role reported by firmware must equal the configured role; a mismatch
                        // throws out of EnterAsync instead of returning a state.
                        if (currentDeviceAccessSideCROSType != DeviceModel.MarketedHearingAidConfiguration.CrosDeviceType)
                        {
                            throw new System.InvalidOperationException("Cros device type does not match between hearing aid configuration and firmware control.");
                        }

                        Log.Info(System.FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Side is a CROS {currentDeviceAccessSideCROSType}."));
                        if (currentDeviceAccessSideCROSType == CrosDeviceType.CrosTransmitter)
                        {
                            // Transmitter won't have a trial fitting session running so end the fitting before Create HAC since it will return and allow the state machine to complete.
                            Log.Info(System.FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: {DeviceModel.Side} Side is a CROS Transmitter. Ending fitting."));
                            // Initialization is marked aborted with no exception, and live fitting
                            // is exited with all three flags false; returning null ends this
                            // side's machine before any HAC is created.
                            DeviceModel.SetInitializationAborted(null, true);
                            await DeviceModel.ExitLiveFittingAsync(false, false, false).ConfigureAwait(false);
                            return null;
                        }

                        bool isConversionComplete = false;
                        // This side becomes a receiver when the other side is configured as a
                        // transmitter and this side is not already a receiver, e.g. other side
                        // CrosTransmitter and this side None leads to a conversion to
                        // CrosReceiver.
                        if (otherSideDeviceModel.MarketedHearingAidConfiguration.CrosDeviceType == CrosDeviceType.CrosTransmitter
                            && currentDeviceAccessSideCROSType != CrosDeviceType.CrosReceiver)
                        {
                            Log.Info(System.FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: CROS Conversion - {DeviceModel.Side} Side changed from Hearing Aid to Receiver."));
                            var crosConversionTask = new TaskCrosConversion(DeviceModel.Side, CrosDeviceType.CrosReceiver);
                            // Failure is read from the task's Exception property after the await;
                            // a non-null value aborts the fitting with true and returns null, so
                            // no later state runs.
                            await TaskRunner.ExecuteTaskAsync(crosConversionTask, cancellationToken).ConfigureAwait(false);
                            if (crosConversionTask.Exception != null)
                            {
                                await StateMachine.AbortFittingAsync(crosConversionTask.Exception, true).ConfigureAwait(false);
                                return null;
                            }

                            isConversionComplete = true;
                        }
                        else if (otherSideDeviceModel.MarketedHearingAidConfiguration.CrosDeviceType == CrosDeviceType.None
                            && currentDeviceAccessSideCROSType == CrosDeviceType.CrosReceiver)
                        {
                            // This is the reverse case: the other side has no CROS role but this
                            // side still reports receiver, so it is converted back to None.
                            Log.Info(System.FormattableString.Invariant($"{DeviceModel.LoggingIdentity}: CROS Conversion - {DeviceModel.Side} Side changed From Receiver to Hearing Aid."));
                            var crosConversionTask = new TaskCrosConversion(DeviceModel.Side, CrosDeviceType.None);
                            await TaskRunner.ExecuteTaskAsync(crosConversionTask, cancellationToken).ConfigureAwait(false);
                            if (crosConversionTask.Exception != null)
                            {
                                await StateMachine.AbortFittingAsync(crosConversionTask.Exception, true).ConfigureAwait(false);
                                return null;
                            }

                            isConversionComplete = true;
                        }

                        // When the roles already agree, for example both None, this flag stays
                        // false and HAC creation follows.
                        if (isConversionComplete)
                        {
                            // A successful conversion reinitializes this side and waits for the
                            // device to disconnect before the connection is closed below.
                            var taskReinitialize = new TaskReinitialize(StateMachine.Dormerex2Side, waitForDisconnect: true);
                            await TaskRunner.ExecuteTaskAsync(taskReinitialize, cancellationToken).ConfigureAwait(false);

                            // Reinitializing will cause the write of firmware structures to fail since they will all be
                            // reinitialized to default values.
                            // Disconnecting to force the fitting structures to be repopulated with data from the device.
                            StateMachine.DeviceModel.DeviceConnectionManager.CloseConnection();
                            // Because the connection was just closed, the disconnected state takes
                            // over instead of HAC creation.
                            return new WirelessDeviceDisconnectedState(StateMachine);
                        }
                    }
                }
            }

            // This is reached when the fitting is not binaural, the device lacks Bluetooth LE, the
            // other side has no configuration, or no conversion was needed.
            return new WirelessCreateHACState(StateMachine);
        }
    }
}
