/*
 * Reads the side characteristic from the hearing device discovery service and maps its single byte
 * to a Side value. Any other length, or any byte without a mapping, is rejected with
 * InvalidOperationException.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class SideGattCharacteristic : ISideGattCharacteristic
    {
        public SideGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.SideGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<Side> ReadSideAsync()
        {
            byte[] sideCharacteristicValue = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);

            // Exactly one byte is required; empty or longer values throw, with the bytes shown in
            // hex.
            if (sideCharacteristicValue.Length != 1)
            {
                throw new InvalidOperationException("Aid returned result of incorrect length: " + sideCharacteristicValue.ToHexString(" "));
            }

            // Codes 0 and 2 map to Left, codes 1 and 3 map to Right, and 255 maps to Unknown. For
            // example, a value of 2 returns Left, while 4 reaches default and throws.
            switch (sideCharacteristicValue[0])
            {
                case 0:
                    return Side.Left;
                case 1:
                    return Side.Right;
                case 2:
                    return Side.Left;
                case 3:
                    return Side.Right;
                case 255:
                    return Side.Unknown;
                default:
                    throw new InvalidOperationException($"Invalid value of Side characteristic: {sideCharacteristicValue.ToHexString(" ")}");
            }
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;
    }
}
