#region Using Directives

using System.Net.NetworkInformation;

using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	/// <summary>Interface defining the value semantics of a Bluetooth Device Address</summary>
	public interface IBLEAddr : IWireStructure
	{
		/// <summary>The kind of BLE MAC Address reperesented by this <see cref="IBLEAddr"/>.</summary>
		AddressType AddrType { get; set; }
		/// <summary>The physical MAC Address reperesented by this <see cref="IBLEAddr"/>.</summary>
		PhysicalAddress PhysicalAddress { get; set; }
	}

}
