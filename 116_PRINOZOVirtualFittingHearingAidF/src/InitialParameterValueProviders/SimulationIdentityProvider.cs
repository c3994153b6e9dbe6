using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.HearingAid.Factory.InitialParameterValueProviders
{
    public class SimulationIdentityProvider : ISimulationIdentityProvider
    {
        public Side Side { get; }

        public string SerialNumber { get; }

        public int NfmiAddress { get; }

        public DeviceAddress MacAddress { get; }

        /// <summary>
        /// Unknown becomes Right. The serial number is the side's name, and the NFMI address is its
        /// numeric enum value. The MAC address is five 255 bytes followed by that value.
        /// Convert.ToByte throws if the value is outside 0..255.
        /// </summary>
        public SimulationIdentityProvider(Side side = Side.Unknown)
        {
            this.Side = ((side == Side.Unknown) ? Side.Right : side);
            this.SerialNumber = this.Side.ToString();
            this.NfmiAddress = (int)this.Side;
            this.MacAddress = new DeviceAddress(new List<byte>
            {
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                Convert.ToByte(this.NfmiAddress, System.Globalization.CultureInfo.InvariantCulture)
            });
        }

        /// <summary>
        /// The base value alone sets the serial number, the NFMI address and the last MAC byte. For
        /// example, 7 gives "7", 7 and 255-255-255-255-255-7. The side affects only the Side
        /// property.
        /// </summary>
        public SimulationIdentityProvider(byte addressBaseValue, Side side = Side.Unknown)
        {
            this.Side = ((side == Side.Unknown) ? Side.Right : side);
            this.SerialNumber = addressBaseValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.NfmiAddress = addressBaseValue;
            this.MacAddress = new DeviceAddress(new List<byte>
            {
                255,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                byte.MaxValue,
                addressBaseValue
            });
        }
    }
}
