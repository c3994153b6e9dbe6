/*
 * Extension checks that sort a preset's current directionality mode into two overlapping groups,
 * omni and directional. Dynamic and Adaptive count as both, so a preset in either of those modes
 * makes both methods return true, while None gives false from both.
 */
namespace PRINOZO.VirtualFitting.Features.Directionality
{
    public static class DirectionalityFeaturePresetExtension
    {
        public static bool IsOmniActive(this IDirectionalityFeaturePreset directionalityFeaturePreset)
        {
            // The null-conditional access sends a null preset, like a null mode, to the final
            // return false.
            var directionality = directionalityFeaturePreset?.DirectionalityMode;
            if (directionality != null)
            {
                if ((directionality.Position == DirectionalityMode.Omni) || (directionality.Position == DirectionalityMode.Dynamic) || (directionality.Position == DirectionalityMode.Adaptive))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsDirectionalActive(this IDirectionalityFeaturePreset directionalityFeaturePreset)
        {
            var directionality = directionalityFeaturePreset?.DirectionalityMode;
            if (directionality != null)
            {
                if ((directionality.Position == DirectionalityMode.Directional) || (directionality.Position == DirectionalityMode.Dynamic) || (directionality.Position == DirectionalityMode.Adaptive))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
