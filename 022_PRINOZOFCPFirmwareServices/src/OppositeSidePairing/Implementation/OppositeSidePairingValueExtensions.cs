using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.FCP.FirmwareServices.OppositeSidePairing.Implementation
{
    /// <summary>
    /// Reads the pairing service's parameter values as the types it hands out: a MAC address parameter is the
    /// address's bytes in order, and the CROS type parameter holds the texts PiccoloCrosDeviceTypeAccess writes.
    /// </summary>
    internal static class OppositeSidePairingValueExtensions
    {
        public static DeviceAddress ToDeviceAddress(this List<byte> addressBytes) => new DeviceAddress(addressBytes);

        public static List<byte> ToBytesList(this DeviceAddress address) => address.GetAddressBytes().ToList();

        public static CrosDeviceType ToCrosType(this string crosType) => crosType switch
        {
            "WiCrosTx" => CrosDeviceType.Transmitter,
            "WiCrosRx" => CrosDeviceType.Receiver,
            "HearingAid" => CrosDeviceType.HearingAidOnly,
            _ => throw new InvalidOperationException("Unexpected CROS/BiCROS device type: " + crosType)
        };
    }
}
