/*
 * Converts Nordic BLE addresses into the generic address types. The plain conversion copies only
 * the bytes, and the richer one also decides whether the address is public or which kind of random
 * address it is.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

using PRINOZO.FCP.Programmers.Connection;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;

using static Zenrovio.DALNOREN.NordicBLE.BLE.GAP.PhysicalAddressToIBLEAddrExtension;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class IBLEAddrExtensions
    {
        public static DeviceAddress ToDeviceAddress(this IBLEAddr address)
        {
            // Only the bytes are carried over, and the Nordic address type is dropped.
            return new DeviceAddress(address.GetAddressBytes());
        }

        public static BleDeviceAddress ToBleDeviceAddress(this IBLEAddr address)
        {
            var addr = ToDeviceAddress(address);
            // Public and public identity addresses both count as public; for random addresses
            // the subtype is taken from the address bytes.
            var type = address.AddrType == Zenrovio.DALNOREN.NordicBLE.Communication.AddressType.Public
                    || address.AddrType == Zenrovio.DALNOREN.NordicBLE.Communication.AddressType.PublicId
                     ? BleDeviceAddressType.Public : PRINOZO.FCP.Programmers.Connection.DeviceAddressExtensions.GetSubTypeOfRandomAddress(addr);

            // The resulting type comes from both the Nordic flag and the address bytes.
            return new BleDeviceAddress(addr, type);
        }
    }
}
