/*
 * Treats a preset's stimulus as enabled only when its stimulus mode adjustment exists and is not
 * Off.
 */
namespace PRINOZO.VirtualFitting.Features.Tinnitus
{
    public static class TinnitusFeaturePresetExtensions
    {

        public static bool IsStimulusEnabled(this ITinnitusFeaturePreset preset)
        {
            return preset.TinnitusStimulusMode != null && preset.TinnitusStimulusMode.Position != TinnitusStimulusMode.Off;
        }

    }
}
