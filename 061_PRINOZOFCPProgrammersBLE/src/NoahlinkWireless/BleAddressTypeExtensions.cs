/*
 * Translates Nibelung BLE address kinds into PRINOZO's BleDeviceAddressType. It maps four named
 * kinds and throws for anything else, so callers must handle the exception for values outside
 * those cases.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using System;

    using PRINOZO.FCP.Programmers.Connection;

    using Nibelung.CPD.Device;

    /// <summary>Extensions on PRINOZO-specific BLE types.</summary>
    public static class BleAddressTypeExtensions
    {
        #region Public Methods

        /// <summary>Converts Nibelung's <see cref="BleAddressType"/> to PRINOZO <see cref="BleDeviceAddressType"/>.</summary>
        /// <param name="nlwAddressType">Nibelung BLE address type.</param>
        /// <returns><see cref="BleDeviceAddressType"/>.</returns>
        public static BleDeviceAddressType ToZenrovioBleDeviceAddressType(
            this BleAddressType nlwAddressType)
        {
            switch (nlwAddressType)
            {
                // The two public kinds both become Unknown, so this conversion cannot be reversed
                // for them.
                case BleAddressType.PublicAddress:
                case BleAddressType.PublicIdentityAddress:
                    return BleDeviceAddressType.Unknown;
                case BleAddressType.RandomStaticAddress:
                    return BleDeviceAddressType.RandomStatic;
                case BleAddressType.RandomPrivateNonresolvableAddress:
                    return BleDeviceAddressType.RandomNonResolvable;
            }

            // Also reached for undefined numeric values, since a C# enum variable can hold any
            // value of its underlying type.
            throw new ArgumentOutOfRangeException(nameof(nlwAddressType));
        }

        #endregion
    }
}
