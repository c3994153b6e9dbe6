/*
 * Reads the hardware revision characteristic of the device information service through the
 * injected GATT access and returns the raw value decoded as UTF-8 text, which callers receive as
 * the circuit code.
 */
using PRINOZO.Common.Extensions.System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class HardwareRevisionGattCharacteristic : IHardwareRevisionGattCharacteristic
    {
        public HardwareRevisionGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;

        public Uuid CharacteristicUuid => ZenrovioBleUuids.HardwareRevisionGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.DeviceInformationServiceUuid;

        public async Task<string> ReadCircuitCodeAsync()
        {
            byte[] readBytes = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);
            // The value is decoded as returned, with no length or content check, unlike the serial
            // number readers.
            string circuitCode = readBytes.Utf8ToString();

            return circuitCode;
        }
    }
}
