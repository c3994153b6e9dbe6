/*
 * Turns a generic device address into a Nordic BLE address by copying its bytes into a
 * PhysicalAddress and tagging it with an address type.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using System.Net.NetworkInformation;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    public static class DeviceAddressExtensions
    {
        public static IBLEAddr ToBLEAddr(this DeviceAddress address, AddressType addressType = AddressType.Random)
        {
            // The caller picks the type; if none is given it is Random.
            var bleAddr = new BLEAddr
            {
                PhysicalAddress = new PhysicalAddress(address.GetAddressBytes()),
                AddrType = addressType
            };

            return bleAddr;
        }
    }
}
