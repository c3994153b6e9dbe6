/*
 * Converts an Nibelung address to a DeviceAddress by turning it into an AddressWithoutType and
 * passing that byte array to the constructor.
 */
namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless
{
    using PRINOZO.Common.ComponentFramework.Data;

    using Nibelung.Domain;

    public static class AddressExtensions
    {
        #region Public Methods

        public static DeviceAddress ToDeviceAddress(this Address nlwAddress)
        {
            return new DeviceAddress(((AddressWithoutType) nlwAddress).ToByteArray());
        }

        #endregion
    }
}
