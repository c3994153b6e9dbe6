using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    /// <summary>
    /// Encapsulates the Battery Status GATT characteristic.
    /// </summary>
    public class BatteryStatusGattCharacteristic : IBatteryStatusGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        /// <inheritdoc />
        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        /// <inheritdoc />
        public Uuid CharacteristicUuid { get; } = ZenrovioBleUuids.HearingAidBatteryLevelCharacteristicUuid;

        /// <summary>
        /// Constructor which takes an <see cref="IBluetoothGattAccess"/> object to use for the underlying Bluetooth communication, necessary because the characteristic doesn't know
        /// how to acquire a Bluetooth communication object.
        /// </summary>
        public BatteryStatusGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            this._bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        /// <inheritdoc />
        public async Task<int> ReadBatteryStatusAsync()
        {
            var returnData = await this._bluetoothGattAccess.ReadFromCharacteristicAsync(this.ServiceUuid, this.CharacteristicUuid).ConfigureAwait(false);
            // Only the first byte is used, as a value from 0 to 255; an empty read throws
            // IndexOutOfRangeException.
            return returnData[0];
        }
    }
}
