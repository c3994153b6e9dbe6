/*
 * Pairs this aid's wireless identity with its paired aid's and offers a paired check.
 */
namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public interface IWirelessConfiguration
	{
		IWirelessIdentity ThisAidIdentity { get; }

		IWirelessIdentity PairedAidIdentity { get; }

		bool IsAidPaired();
	}
}
