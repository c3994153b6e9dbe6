/*
 * Reads the opposite-side NFMI device id characteristic from the hearing device discovery service.
 * It decodes the value exactly as the reader for the device's own id does: big-endian unsigned
 * bytes converted to int.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class OppositeSideNfmiDeviceIdGattCharacteristic : IOppositeSideNfmiDeviceIdGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public OppositeSideNfmiDeviceIdGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.OppositeSideNfmiDeviceIdGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<int> ReadOppositeSideNfmiDeviceIdAsync()
        {
            byte[] rawOppositeSideNfmiDeviceId = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);
            // Convert.ToInt32 is range-checked, so values above int.MaxValue raise
            // OverflowException rather than wrapping to a negative id.
            return Convert.ToInt32(rawOppositeSideNfmiDeviceId.ToUIntBigEndian());
        }
    }
}
