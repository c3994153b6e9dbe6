/*
 * Enables or disables the AdaptiveTuning entry of the favorite button action position map
 * according to whether an adaptive tuning feature exists. A null adjustment, or a map without that
 * position, leaves everything untouched.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio.Rules
{
    public class FavoriteButtonActionAdaptiveTuningEnabledDependsOnAdaptiveTuningAvailabilityRule
    {
       public static void Apply(IAdjustment<FavoriteButtonAction> favoriteButtonActionAdjustment, IAdaptiveTuningFeature adaptiveTuningFeature)
        {
            if (favoriteButtonActionAdjustment != null)
            {
                if (favoriteButtonActionAdjustment.PositionMap.ContainsPosition(FavoriteButtonAction.AdaptiveTuning))
                {
                    // The entry is enabled exactly when adaptiveTuningFeature is non-null, and
                    // disabled otherwise.
                    var isAtPositionNumber2Enabled = adaptiveTuningFeature != null;
                    favoriteButtonActionAdjustment.PositionMap[FavoriteButtonAction.AdaptiveTuning].Enabled =
                        isAtPositionNumber2Enabled;
                }
            }
        }
    }
}
