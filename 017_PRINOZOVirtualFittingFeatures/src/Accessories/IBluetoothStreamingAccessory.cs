/*
 * Holds a streaming accessory's type together with its MAC address, both settable.
 */
using System.Net.NetworkInformation;

namespace PRINOZO.VirtualFitting.Features.Accessories
{
	public interface IBluetoothStreamingAccessory
	{
		StreamingAccessory StreamingAccessory { get; set; }
		PhysicalAddress MacAddress { get; set; }
	}
}
