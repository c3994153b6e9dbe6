/*
 * Reads the Device Configuration characteristic through the injected IBluetoothGattAccess and
 * decodes its first byte into a DeviceConfiguration. Bit 2 gives the programmable-only flag, and
 * bits 0–1 give the Cros device type. Any bytes after the first, and bits 3–7 of the first byte,
 * are ignored.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Encapsulates the Device Configuration GATT characteristic.
    /// </summary>
    public class DeviceConfigurationGattCharacteristic : IDeviceConfigurationGattCharacteristic
    {
        /// <summary>
        /// This is the class's only state. Each call to ReadDeviceConfigurationAsync does a fresh
        /// read over it, and nothing is cached between calls.
        /// </summary>
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        /// <summary>
        /// Constructor which takes an <see cref="IBluetoothGattAccess"/> object to use for the underlying Bluetooth communication, necessary because the characteristic doesn't know
        /// how to acquire a Bluetooth communication object.
        /// </summary>
        public DeviceConfigurationGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            this._bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        /// <inheritdoc />
        public Uuid CharacteristicUuid => ZenrovioBleUuids.DeviceConfigurationGattCharacteristicUuid;

        /// <inheritdoc />
        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        /// <inheritdoc />
        public async Task<DeviceConfiguration> ReadDeviceConfigurationAsync()
        {
            var returnData = await this._bluetoothGattAccess.ReadFromCharacteristicAsync(this.ServiceUuid, this.CharacteristicUuid).ConfigureAwait(false);

            // An empty read is reported as an InvalidOperationException with a clear message here,
            // instead of failing on the index access below.
            if (returnData.Length < 1)
            {
                throw new InvalidOperationException($"Less than 1 byte of data read from the Device Configuration Characteristic.");
            }

            var firstByte = returnData[0];

            var isProgrammableOnlyWirelessDevice = ((firstByte & 0b0000_0100) != 0);

            // Only the two low bits choose the type. For example, a first byte of 0x06 (0b110)
            // masks to 2, giving Receiver with the programmable-only flag true. A masked value of
            // 3 means both bits are set, and that throws.
            return (firstByte & 0b0000_0011) switch
            {
                0 => new DeviceConfiguration(CrosDeviceType.None, isProgrammableOnlyWirelessDevice),
                1 => new DeviceConfiguration(CrosDeviceType.Transmitter, isProgrammableOnlyWirelessDevice),
                2 => new DeviceConfiguration(CrosDeviceType.Receiver, isProgrammableOnlyWirelessDevice),
                _ => throw new InvalidOperationException($"The device had both the transmitter and receiver bit set in the value read from Device Configuration Characteristic."),
            };
        }
    }
}
