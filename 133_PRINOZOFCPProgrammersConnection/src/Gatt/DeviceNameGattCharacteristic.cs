using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Encapsulates the Device Name GATT characteristic.
    /// </summary>
    public class DeviceNameGattCharacteristic : IDeviceNameGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        /// <summary>
        /// Constructor which takes an <see cref="IBluetoothGattAccess"/> object to use for the underlying Bluetooth communication, necessary because the characteristic doesn't know
        /// how to acquire a Bluetooth communication object.
        /// </summary>
        public DeviceNameGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            this._bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        /// <inheritdoc />
        public Uuid CharacteristicUuid => ZenrovioBleUuids.DeviceNameGattCharacteristicUuid;

        /// <inheritdoc />
        public Uuid ServiceUuid => ZenrovioBleUuids.GenericAccessServiceUuid;

        /// <inheritdoc />
        public async Task<string> ReadDeviceNameAsync()
        {
            var returnData = await this._bluetoothGattAccess.ReadFromCharacteristicAsync(this.ServiceUuid,  this.CharacteristicUuid).ConfigureAwait(false);

            // Names of up to 20 bytes are accepted, including an empty name; longer reads throw
            // and show the bytes in hex.
            if (returnData.Length > 20)
            {
                throw new InvalidOperationException("The device name bytes returned from the aid are of incorrect length: " + returnData.ToHexString(" "));
            }

            return returnData.Utf8ToString();
        }
    }
}
