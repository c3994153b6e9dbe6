/*
 * Read-only summary of a BLE device: a label, the last GAP state seen, its connection role and its
 * MAC address.
 */
#region Using Directives

using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;

#endregion

namespace Zenrovio.DALNOREN.NordicBLE.BLE
{
	public interface IBLEDeviceInformation
	{
		string Label { get; }
		GAPStates LastKnownGAPState { get; }
		GAPConnectionRole BLERole { get; }
		IBLEAddr MACAddress { get; }
	}
}
