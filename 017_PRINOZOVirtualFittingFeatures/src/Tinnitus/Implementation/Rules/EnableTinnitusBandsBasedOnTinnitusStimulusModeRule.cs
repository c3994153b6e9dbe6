/*
 * Sets every band of every preset to enabled exactly when that preset's stimulus is enabled. It
 * acts only when Apply is called and holds no event subscriptions.
 */
namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules
{
    public class EnableTinnitusBandsBasedOnTinnitusStimulusModeRule
    {
        private readonly ITinnitusFeature _tinnitusFeature;

        public EnableTinnitusBandsBasedOnTinnitusStimulusModeRule(ITinnitusFeature tinnitusFeature)
        {
            _tinnitusFeature = tinnitusFeature;
        }

        public void Apply()
        {
            foreach (var tinnitusFeaturePreset in _tinnitusFeature.FeaturePresets)
            {
                foreach (var band in tinnitusFeaturePreset.Bands)
                {
                    band.Enabled = tinnitusFeaturePreset.IsStimulusEnabled();
                }
            }
        }
    }
}
