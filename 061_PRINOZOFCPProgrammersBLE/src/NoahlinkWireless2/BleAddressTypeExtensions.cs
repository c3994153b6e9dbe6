/*
 * Maps a BleAddressType to a BleDeviceAddressType and throws for any value without a case below.
 */
using System;
using Nibelung2.CPD.Device;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
    public static class BleAddressTypeExtensions
    {
        /// <summary>
        /// Converts to the zenrovio BLE device address type.
        /// </summary>
        /// <param name="nlwAddressType">Type of the nlw address.</param>
        /// <returns>The matching BleDeviceAddressType.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">nlwAddressType</exception>
        public static BleDeviceAddressType ToZenrovioBleDeviceAddressType(this BleAddressType nlwAddressType)
        {
            switch (nlwAddressType)
            {
                // Random has no matching result of its own, so it gets the same result as Unknown.
                case BleAddressType.Unknown:
                case BleAddressType.Random:
                    return BleDeviceAddressType.Unknown;
                // ProprietaryPrivate is reported as Reserved.
                case BleAddressType.ProprietaryPrivate:
                    return BleDeviceAddressType.Reserved;
                case BleAddressType.Public:
                    return BleDeviceAddressType.Public;
                // Any other value, whether an unlisted member or a cast integer, throws an
                // exception naming the parameter.
                default:
                    throw new ArgumentOutOfRangeException(nameof(nlwAddressType));
            }
        }
    }
}
