/*
 * Writes a requested scatternet state to the device's scatternet GATT characteristic over a BLE
 * connection. The task reads the connection, whether the device belongs to a Bluetooth end-to-end
 * fitting pair and the logging identity from the device model, then delegates to
 * SetScatternetStateOnBleConnectionAsync. That method validates support, may substitute a
 * temporarily-disabled state for a paired device, writes the state and logs it. A non-BLE
 * connection or a missing characteristic raises InvalidOperationException.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using ProFit.Framework.Communications.Connection;
using ProFit.Framework.Communications.Interfaces;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Framework.Communications.TasksAndTaskRunner.Tasks
{
    public class TaskSetScatternetState : CommunicationsTask
    {
        private readonly ScatternetState _desiredState;
        private readonly IGattCharacteristicFactory? _gattCharacteristicFactoryOverride;

        /// <summary>
        /// True maps to Enabled and false to Disabled; TemporarilyDisabled can be requested only
        /// through the other constructor.
        /// </summary>
        public TaskSetScatternetState(Side side, bool enableScatternet, IGattCharacteristicFactory? gattCharacteristicFactoryOverride = null)
            : this(side, enableScatternet ? ScatternetState.Enabled : ScatternetState.Disabled, gattCharacteristicFactoryOverride) {}

        /// <summary>
        /// The override, which may be null, is passed unchanged to the characteristic lookup on
        /// every execution.
        /// </summary>
        public TaskSetScatternetState(Side side, ScatternetState state, IGattCharacteristicFactory? gattCharacteristicFactoryOverride = null)
            : base(side)
        {
            _desiredState = state;
            _gattCharacteristicFactoryOverride = gattCharacteristicFactoryOverride;
        }

        /// <summary>
        /// Executes the task implementation.
        /// </summary>
        /// <param name="taskDataProvider">The task data provider.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        protected override async Task ExecuteTaskImplAsync(ICommunicationsTaskDataProvider taskDataProvider, CancellationToken cancellationToken)
        {
            var deviceModel = taskDataProvider.GetDeviceModel(Side);
            await SetScatternetStateOnBleConnectionAsync(deviceModel.DeviceConnectionManager.DeviceConnection,
                deviceModel is IWirelessDeviceModel wirelessModel && wirelessModel.IsPartOfBluetoothE2EFittingPair,
                cancellationToken,
                deviceModel.LoggingIdentity).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the connection and the pairing flag as arguments, so it can run without a device
        /// model.
        /// </summary>
        internal async Task SetScatternetStateOnBleConnectionAsync(IProFitDeviceConnection proFitConnection, bool isPartOfBluetoothE2EPair,
            CancellationToken cancellationToken, string loggingIdentity)
        {
            if (proFitConnection.InnerConnection is IBleDeviceConnection bleConnection)
            {
                var gattCharacteristic = await bleConnection.GetGattCharacteristicAsync<IScatternetEnabledGattCharacteristic>(_gattCharacteristicFactoryOverride).ConfigureAwait(false);
               
                // The scatternet gatt characteristic is a rw-characteristic and
                // the only available implementation is iOS. Windows and Android always returns
                // a supported states list of empty so we don't have a good way to verify what is 
                // or is not valid. If we try to a state that isn't present it will throw an exception.
                // One way that it might ne possible to determine this is by internal firmware version.

                if (gattCharacteristic is null)
                {
                    throw new InvalidOperationException("The Piccolo device does not support the scatternet enabled GATT characteristic, something is wrong with the aid.");
                }

                // Inside the forced version range the supported-states check is skipped entirely;
                // outside it, a state missing from SupportedStates throws before anything is
                // written.
                if (!ForceScatternetWithoutCheckingSupportedVersions(proFitConnection.FirmwareVersion) &&
                    !gattCharacteristic.SupportedStates.Contains(_desiredState))
                {
                    throw new InvalidOperationException($"{_desiredState} is not supported on this device.");
                }

                // Cancellation is checked once, after validation and before the write, and it
                // returns quietly instead of throwing.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // For a paired device in the forced version range, both Disabled and
                // TemporarilyDisabled are written as TemporarilyDisabled through the unchecked
                // write, with no supported-states check.
                if (_desiredState is ScatternetState.Disabled or ScatternetState.TemporarilyDisabled && 
                    isPartOfBluetoothE2EPair && ForceScatternetWithoutCheckingSupportedVersions(proFitConnection.FirmwareVersion))
                {
                    await gattCharacteristic.WriteValueWithoutCheckingSupportedStatesAsTemporaryBugWorkaround(ScatternetState.TemporarilyDisabled).ConfigureAwait(false);
                    _log.Debug($"Scatternet state set to {_desiredState} for {loggingIdentity}");
                }
                else
                {
                    // Example: requesting Disabled on a paired device whose characteristic lists
                    // TemporarilyDisabled writes TemporarilyDisabled; an unpaired device, or one
                    // whose list lacks that state, gets Disabled.
                    var desiredState = _desiredState;
                    if (desiredState is ScatternetState.Disabled && isPartOfBluetoothE2EPair &&
                        gattCharacteristic.SupportedStates.Contains(ScatternetState.TemporarilyDisabled))
                    {
                        desiredState = ScatternetState.TemporarilyDisabled;    
                    }

                    await gattCharacteristic.SetScatternetStateAsync(desiredState).ConfigureAwait(false);
                    _log.Debug($"Scatternet state set to {desiredState} for {loggingIdentity}");
                }
            }
            else
            {
                throw new InvalidOperationException("The provided connection is not an IBleDeviceConnection.");
            }
        }

        public override bool IsWriteTask => true;

        /// <summary>
        /// Both bounds are exclusive: versions above 10.1.0.8.0 and below 10.1.0.13.0, such as
        /// 10.1.0.8.1 or 10.1.0.12.0, return true, while 10.1.0.8.0 and 10.1.0.13.0 themselves
        /// return false.
        /// </summary>
        public static bool ForceScatternetWithoutCheckingSupportedVersions(FirmwareVersion firmwareVersion)
        {
            return firmwareVersion > new FirmwareVersion(10, 1, 0, 8, 0) && firmwareVersion < new FirmwareVersion(10, 1, 0, 13, 0);
        }
    }
}
