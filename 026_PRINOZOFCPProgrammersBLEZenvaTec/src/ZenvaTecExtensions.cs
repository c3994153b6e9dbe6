/*
 * Converts between the UUID and Uuid identifier types, turns string-keyed advertisement
 * dictionaries into typed advertising-data maps, and maps each ZenvaTecEnvironment to its
 * transport layer type. A UUID is never used as a device address directly. It goes through
 * ToDeviceAddress or ToOpaqueBleDeviceIdentifier instead, so the same peripheral always yields the
 * same address and identifier. Advertisement conversion relies on the private
 * GetAdvertisementDataType helper, which logs each key it cannot parse as hex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using PRINOZO.FCP.Programmers.BLE.ZenvaTec.Enums;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

using Telriria.Programmer;

namespace PRINOZO.FCP.Programmers.BLE.ZenvaTec
{
    /// <summary>
    ///     Extension methods for <see cref="IProgrammer" /> and related conversions.
    /// </summary>
    public static class ZenvaTecExtensions
    {
        /// <summary>
        /// Direct cast, so any programmer that does not implement IZenvaTecProgrammer throws
        /// InvalidCastException rather than returning null.
        /// </summary>
        public static IZenvaTecProgrammer AsZenvaTec(this IProgrammer bleProgrammer)
        {
            return (IZenvaTecProgrammer)bleProgrammer;
        }

        /// <summary>
        /// Each of the four environments maps to one transport type, and any other value throws
        /// NotImplementedException.
        /// </summary>
        public static TransportLayerType ToTransportLayerType(this ZenvaTecEnvironment environment) =>
            environment switch
            {
                ZenvaTecEnvironment.LocalMockup => TransportLayerType.ZenvaTecLocalMockup,
                ZenvaTecEnvironment.Development => TransportLayerType.ZenvaTecDevelopment,
                ZenvaTecEnvironment.Staging => TransportLayerType.ZenvaTecStaging,
                ZenvaTecEnvironment.Production => TransportLayerType.ZenvaTecProduction,
                _ => throw new NotImplementedException(),
            };


        /// <summary>
        /// The address is deterministic: SHA-256 of the ASCII form of the UUID string, cut to its
        /// first 6 bytes (48 bits), so one UUID always gives the same address.
        /// </summary>
        public static DeviceAddress ToDeviceAddress(this UUID uuid)
        {
            using (var sha = SHA256.Create())
            {
                return new DeviceAddress(sha.ComputeHash(Encoding.ASCII.GetBytes(uuid.ToString())).Take(6));
            }
        }

        public static IOpaqueBleDeviceIdentifier ToOpaqueBleDeviceIdentifier(this UUID uuid)
        {
            // Marked PerDeviceStatic and stamped with the connection's version constant, so the
            // identifier stays fixed for a given UUID.
            return new OpaqueBleDeviceIdentifier(ZenvaTecProgrammerConnection.ZenvaTecOpaqueBleDeviceIdentifierVersion, uuid, OpaqueBleDeviceIdentifierType.PerDeviceStatic);
        }

        public static UUID ToTelririaUUID(this Uuid dormerex2Uuid)
        {
            return new UUID(dormerex2Uuid.ToString());
        }

        public static Uuid ToDORMEREX2Uuid(this UUID telririaUUID)
        {
            // The UUID text is handed to the hex parser with '-' as the separator character, and
            // the resulting bytes build the Uuid.
            return new Uuid(telririaUUID.ToString().GetBytesFromHexString('-'));
        }

        public static IReadOnlyDictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> ToDORMEREX2AdvertisementData(this IDictionary<string, byte[]> telririaAdvertisementData)
        {
            // Pre-sized to the input count because each key produces exactly one entry.
            Dictionary<AdvertisingDataType, IReadOnlyList<IBleAdvertisingData>> dormerex2AdvertisementData = new(telririaAdvertisementData.Count);

            foreach (var kvp in telririaAdvertisementData)
            {
                AdvertisingDataType type = GetAdvertisementDataType(kvp.Key);

                List<IBleAdvertisingData> list = new()
                {
                    new BleAdvertisingData(type, kvp.Value),
                };
                // Add throws ArgumentException if two keys parse to the same type, for example
                // "ff" and "0FF" both give 255, and each list holds one entry.
                dormerex2AdvertisementData.Add(type, list);
            }

            return dormerex2AdvertisementData;
        }

        private static AdvertisingDataType GetAdvertisementDataType(string advertisementType)
        {
            try
            {
                // Keys are read as hex, so "09" gives 9 and "ff" gives 255. Only FormatException
                // is caught here, and it is logged and then rethrown.
                return (AdvertisingDataType)Convert.ToInt32(advertisementType, 16);
            }
            catch (FormatException)
            {
                BLELogging.LogString($"Unable to convert '{advertisementType}' to AdvertisingDataType", logToConsole: true);
                throw;
            }
        }
    }
}
