using System;
using System.Net.NetworkInformation;

namespace Zenrovio.DALNOREN.NordicBLE.Communication
{
	/// <summary>Enumeration defining the various BLE MAC address types.</summary>
	public enum AddressType : byte
	{
		/// <summary>A public BLE MAC Address</summary>
		Public = 0,
		/// <summary>A random/private BLE MAC Address</summary>
		Random = 1,
		/// <summary>An look-up into the Known Identity Store for the dongle represented by the parent <see cref="IBLEAddr"/>, where the phsyical address is public.</summary>
		PublicId = 2,
		/// <summary>An look-up into the Known Identity Store for the dongle represented by the parent <see cref="IBLEAddr"/>, where the phsyical address is random/private.</summary>
		RandomId = 3,
	}
}
