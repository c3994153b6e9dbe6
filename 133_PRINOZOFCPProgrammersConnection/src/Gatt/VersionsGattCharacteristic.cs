/*
 * Reads the twelve-byte versions characteristic and splits it into firmware version, firmware
 * configuration version and application id. ReadVersionsAsync only fetches the bytes. All decoding
 * happens in the static parser, which can also be applied to bytes obtained elsewhere.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection.Gatt
{
    public class VersionsGattCharacteristic : IVersionsGattCharacteristic
    {
        public VersionsGattCharacteristic(IBluetoothGattAccess bluetoothGattAccess)
        {
            _bluetoothGattAccess = bluetoothGattAccess.ThrowIfNull(nameof(bluetoothGattAccess));
        }

        public Uuid CharacteristicUuid => ZenrovioBleUuids.VersionNumbersUuid;

        public Uuid ServiceUuid => ZenrovioBleUuids.HearingDeviceDiscoveryService;

        public const int ExpectedCharacteristicDataLength = 12;

        public async Task<VersionsCharacteristicData> ReadVersionsAsync()
        {
            byte[] rawVersionNumbers = await _bluetoothGattAccess.ReadFromCharacteristicAsync(ServiceUuid, CharacteristicUuid).ConfigureAwait(false);
            return ParseVersionsCharacteristicData(rawVersionNumbers);
        }

        /// <summary>
        /// Layout: bytes 0 to 3 are the first four firmware version fields, bytes 4 and 5 form a
        /// big-endian build number, bytes 6 to 10 are the five configuration version fields, and
        /// byte 11 is the application id. Any length other than twelve throws.
        /// </summary>
        public static VersionsCharacteristicData ParseVersionsCharacteristicData(byte[] versionBytes)
        {
            if (versionBytes.Length != ExpectedCharacteristicDataLength)
            {
                throw new InvalidOperationException("Aid returned result of incorrect length: " + versionBytes.ToHexString(" "));
            }

            // High byte first: 0x01 then 0x2C gives 256 + 44 = 300.
            int buildNumber = (versionBytes[4] << 8) + versionBytes[5];
            FirmwareVersion firmwareVersion = new FirmwareVersion(versionBytes[0], versionBytes[1], versionBytes[2], versionBytes[3], buildNumber);
            FirmwareConfigurationVersion firmwareConfigurationVersion = new FirmwareConfigurationVersion(versionBytes[6], versionBytes[7], versionBytes[8], versionBytes[9], versionBytes[10]);
            int applicationId = versionBytes[11];
            return new VersionsCharacteristicData(firmwareVersion, firmwareConfigurationVersion, applicationId);
        }

        private readonly IBluetoothGattAccess _bluetoothGattAccess;
    }
}
