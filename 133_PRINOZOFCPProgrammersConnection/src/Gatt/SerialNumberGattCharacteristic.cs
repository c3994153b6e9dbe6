/*
 * Reads the device's own serial number from the discovery service as UTF-8 text, rejecting values
 * longer than twenty bytes. One instance serves both the hearing aid id interface and the serial
 * number interface.
 */
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class SerialNumberGattCharacteristic : IHearingAidIdGattCharacteristic, ISerialNumberGattCharacteristic
    {
        public SerialNumberGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.HearingAidIdGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<string> ReadSerialNumberAsync()
        {
            byte[] serialNumberBytes = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);

            // Only overlong values are rejected, with the bytes shown in hex. A value of twenty
            // bytes or fewer, including an empty one, is decoded.
            if (serialNumberBytes.Length > 20)
            {
                throw new InvalidOperationException($"The serial number bytes returned from the aid are of incorrect length: {serialNumberBytes.ToHexString(" ")}");
            }

            return serialNumberBytes.Utf8ToString();
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;
    }
}
