/*
 * Discovers which scatternet enable characteristic a device exposes and wraps it together with the
 * set of states the device accepts. CreateAsync probes the legacy characteristic first and the
 * enhanced one only after that, so a device with both is treated as legacy. It returns null when
 * neither is present, or when the enhanced one is present without its version characteristic.
 * Writes go through SetScatternetStateAsync, which rejects states outside the discovered set and
 * then sends the enum value as a single byte without response.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public sealed class ScatternetEnabledGattCharacteristic : IScatternetEnabledGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public Uuid CharacteristicUuid { get; }

        public Uuid ServiceUuid => ZenrovioBleUuids.ScatternetServiceUuid;

        public IReadOnlyCollection<ScatternetState> SupportedStates { get; }

        /// <summary>
        /// Private so that instances come only from CreateAsync, which has already null-checked the
        /// GATT access passed here.
        /// </summary>
        private ScatternetEnabledGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess, Uuid characteristicUuid, IReadOnlyCollection<ScatternetState> supportedStates)
        {
            _bluetoothGattAccess = bluetoothGattAccess;
            CharacteristicUuid = characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            SupportedStates = supportedStates.ThrowIfNull(nameof(supportedStates));
        }

        public static async Task<ScatternetEnabledGattCharacteristic?> CreateAsync(IBluetoothGattAccess gattAccess, ICategorizedLogger? log = null)
        {
            gattAccess.ThrowIfNull(nameof(gattAccess));

            // From here on log is non-null, so the later log! uses never see null.
            log ??= Logger.Common().BindCategory("GATT");

            // Both characteristic variants support Disable and EnableInBondableMode; the enhanced
            // branch adds up to two more states.
            List<ScatternetState> supportedStates = new List<ScatternetState>(capacity: 3)
            {
                ScatternetState.Disable,
                ScatternetState.EnableInBondableMode,
            };

            Uuid uuidToUse;
            if (await gattAccess.IsCharacteristicAvailableOnServiceAsync(ZenrovioBleUuids.ScatternetEnableCharacteristicUuid, ZenrovioBleUuids.ScatternetServiceUuid).ConfigureAwait(false))
            {
                log!.Info("The legacy Scatternet Enabled GATT characteristic is available on this device.");
                uuidToUse = ZenrovioBleUuids.ScatternetEnableCharacteristicUuid;
            }
            else if (await gattAccess.IsCharacteristicAvailableOnServiceAsync(ZenrovioBleUuids.EnhancedScatternetEnableCharacteristicUuid, ZenrovioBleUuids.ScatternetServiceUuid).ConfigureAwait(false))
            {
                log!.Info("The Enhanced Scatternet Enabled GATT characteristic is available on this device.");
                uuidToUse = ZenrovioBleUuids.EnhancedScatternetEnableCharacteristicUuid;
                supportedStates.Add(ScatternetState.EnableInNonBondableMode);

                // This requires reading the Enhanced Scatternet Version GATT char.
                if (await gattAccess.IsCharacteristicAvailableOnServiceAsync(ZenrovioBleUuids.EnhancedScatternetEnableVersionCharacteristic, ZenrovioBleUuids.ScatternetServiceUuid).ConfigureAwait(false))
                {
                    byte[] scatternetEnabledVersionBytes = await gattAccess.ReadFromCharacteristicAsync(ZenrovioBleUuids.ScatternetServiceUuid, ZenrovioBleUuids.EnhancedScatternetEnableVersionCharacteristic).ConfigureAwait(false);
                    // A missing or empty version value is treated as a device error and throws
                    // rather than returning null.
                    if (scatternetEnabledVersionBytes == null || scatternetEnabledVersionBytes.Length < 1)
                    {
                        log!.Error("The BLE device returned a null or empty value from the scatternet enabled version characteristic, something is wrong.");
                        throw new InvalidOperationException("The BLE device returned a null or empty value from the scatternet enabled version characteristic, something is wrong.");
                    }

                    // Only a version byte of 2 or more adds
                    // DisableAndRetainExistingE2EConnections. For example, a version of 1 leaves
                    // the enhanced set at three states, while 2 makes it four.
                    if (scatternetEnabledVersionBytes[0] > 1)
                    {
                        supportedStates.Add(ScatternetState.DisableAndRetainExistingE2EConnections);
                    }
                }
                else
                {
                    // A missing version characteristic is logged as a disconnection and yields
                    // null, the same result as a device with no scatternet characteristic.
                    log!.Info("The BLE device disconnected between discovering the enhanced scatternet enabled characteristic and discovering the version characteristic.");
                    return null;
                }
            }
            else
            {
                log!.Info("A Scatternet Enabled GATT characteristic is not available on this device.");
                return null;
            }

            return new ScatternetEnabledGattCharacteristic(gattAccess, uuidToUse, supportedStates);
        }

        /// <summary>
        /// true maps to EnableInBondableMode and false to Disable, and every instance's supported
        /// set contains both.
        /// </summary>
        [Obsolete("Please start using SetScatternetStateAsync instead.")]
        public Task SetScatternetEnabledAsync(bool scatternetEnabled) => SetScatternetStateAsync(scatternetEnabled ? ScatternetState.EnableInBondableMode : ScatternetState.Disable);

        public Task SetScatternetStateAsync(ScatternetState state)
        {
            if (!SupportedStates.Contains(state))
            {
                throw new ArgumentOutOfRangeException(nameof(state), $"The Scatternet Enabled GATT Characteristic (UUID {CharacteristicUuid} doesn't supported {state} on this device.");
            }

            // The state's numeric enum value is cast to one byte and written without requesting a
            // response.
            return _bluetoothGattAccess.WriteToCharacteristicAsync(ServiceUuid, CharacteristicUuid, new byte[] { (byte)state }, writeWithResponse: false);
        }

        [Obsolete("Only use this method for 10.1.0.9.0 through 10.1.0.9.12. This method will be removed when support for those versions is dropped.")]
        public Task WriteValueWithoutCheckingSupportedStatesAsTemporaryBugWorkaround(ScatternetState state)
        {
            // Writes the same single byte as SetScatternetStateAsync but skips the SupportedStates
            // check, so any state value reaches the device.
            return _bluetoothGattAccess.WriteToCharacteristicAsync(ServiceUuid, CharacteristicUuid, new byte[] { (byte)state }, writeWithResponse: false);
        }
    }
}
