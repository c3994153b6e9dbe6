/*
 * Reads a device type from a GATT characteristic of the hearing device discovery service through
 * the injected IBluetoothGattAccess, and maps it to CrosDeviceType.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class WiCrosDeviceTypeGattCharacteristic : IWiCrosDeviceTypeGattCharacteristic
    {
        private readonly IBluetoothGattAccess _bluetoothGattAccess;
        public WiCrosDeviceTypeGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.WiCrosDeviceTypeGattCharacteristicUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public async Task<CrosDeviceType> ReadWiCrosDeviceTypeAsync()
        {
            // Only the first element of the value that was read is used; an empty read makes First
            // throw InvalidOperationException.
            var rawValue = Convert.ToInt32((await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false)).First());
            // The mapping is fixed: 0 is Hearing, 1 is Programmer and 2 is Remote; any other
            // value, such as 3, throws ArgumentOutOfRangeException.
            switch(rawValue)
            {
                case 0:
                    return CrosDeviceType.Hearing;
                case 1:
                    return CrosDeviceType.Programmer;
                case 2:
                    return CrosDeviceType.Remote;
                default:
                    throw new ArgumentOutOfRangeException(FormattableString.Invariant($"Invalid WiCROS device type value: {rawValue}. Must be 0, 1 or 2."));
            }
        }
    }
}
