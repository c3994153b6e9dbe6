/*
 * Reads the battery level characteristic from the hearing device discovery service and scales its
 * first byte into an integer level.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class LegacyBatteryLevelGattCharacteristic : ILegacyBatteryLevelGattCharacteristic
    {
        public LegacyBatteryLevelGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public Uuid CharacteristicUuid { get; } = ZenrovioBleUuids.HearingAidBatteryLevelCharacteristicUuid;

        public async Task<int> ReadBatteryLevelAsync()
        {
            byte[] rawBatteryLevelBytes = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);
            // Only byte 0 is used. It is multiplied by ten and masked to the low eight bits, so a
            // raw 7 yields 70. An empty read throws IndexOutOfRangeException.
            return (rawBatteryLevelBytes[0] * 10) & 0xFF;
        }
    }
}
