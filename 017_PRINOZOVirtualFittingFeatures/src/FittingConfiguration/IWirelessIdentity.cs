/*
 * Read-only wireless identity: pairing id, BLE MAC address and an optional Nfmi address.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public interface IWirelessIdentity
	{
		string AidPairingId { get; }

		DeviceAddress BleMacAddress { get; }

		int? NfmiAddress { get; }
	}
}
