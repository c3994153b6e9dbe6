/*
 * Reads the other hearing aid's serial number from the discovery service as UTF-8 text, after
 * rejecting values longer than twenty bytes. The checks and decoding match those of the device's
 * own serial number reader.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class OtherHearingAidIdGattCharacteristic : IOtherHearingAidIdGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public OtherHearingAidIdGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.OtherHearingAidIdGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<string> ReadOppositeSideSerialNumberAsync()
        {
            byte[] serialNumberBytes = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);

            // Twenty bytes is only an upper bound; shorter values, including empty ones, are
            // decoded. A rejected value appears in the message as space-separated hex.
            if (serialNumberBytes.Length > 20)
            {
                throw new InvalidOperationException($"The serial number bytes returned from the aid are of incorrect length: {serialNumberBytes.ToHexString(" ")}");
            }

            return serialNumberBytes.Utf8ToString();
        }
    }
}
