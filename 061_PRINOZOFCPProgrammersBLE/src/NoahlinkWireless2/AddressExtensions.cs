/*
 * Converts an Address into a DeviceAddress by casting it to AddressWithoutType and wrapping the
 * bytes returned by ToByteArray.
 */
using System.Collections.Generic;
using Nibelung2.Domain;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    public static class AddressExtensions
    {
        public static DeviceAddress ToDeviceAddress(this Address nlw2Address)
        {
            return new DeviceAddress((IEnumerable<byte>)((AddressWithoutType)nlw2Address).ToByteArray());
        }
    }
}
