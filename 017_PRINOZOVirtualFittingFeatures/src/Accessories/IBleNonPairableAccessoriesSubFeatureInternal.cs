/*
 * Lets internal callers apply the sub-feature's best-fit rules on request.
 */
namespace PRINOZO.VirtualFitting.Features.Accessories
{
	public interface IBleNonPairableAccessoriesSubFeatureInternal
	{
		void ApplyBestFitRules();
	}
}
