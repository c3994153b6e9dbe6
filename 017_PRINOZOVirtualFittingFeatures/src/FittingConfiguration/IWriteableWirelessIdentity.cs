/*
 * Redeclares every identity property with a setter via new, so writers can change all three.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public interface IWriteableWirelessIdentity : IWirelessIdentity
	{
		new string AidPairingId { get; set; }

		new DeviceAddress BleMacAddress { get; set; }

		new int? NfmiAddress { get; set; }
	}
}
