/*
 * Reports test mode when either the aid or the user test flag is set, and treats a null
 * configuration feature as not in test mode.
 */
namespace PRINOZO.VirtualFitting.Features.FittingConfiguration
{
	public static class FittingConfigurationExtensions
	{
		public static bool IsInTestMode(this IFittingConfigurationFeature fittingConfigurationFeature)
		{
			if (fittingConfigurationFeature == null)
			{
				return false;
			}
			return fittingConfigurationFeature.IsAidInTestMode || fittingConfigurationFeature.InUserTestMode;
		}
	}
}
