/*
 * Reads this device's NFMI device id characteristic and returns its bytes interpreted as a
 * big-endian unsigned number converted to int.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class NfmiDeviceIdGattCharacteristic : INfmiDeviceIdGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public NfmiDeviceIdGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.NfmiDeviceIdGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<int> ReadNfmiDeviceIdAsync()
        {
            byte[] rawNfmiDeviceId = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);
            // Convert.ToInt32 is range-checked, so an unsigned value above int.MaxValue raises
            // OverflowException instead of turning negative.
            return Convert.ToInt32(rawNfmiDeviceId.ToUIntBigEndian());
        }
    }
}
