using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for <see cref="DecreaseFrequencyTranslationGainAction"/>
    /// </summary>
    public class DecreaseFrequencyTranslationGainActionFactory : ExpertAssistantActionFactoryBase<DecreaseFrequencyTranslationGainAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Only the first preset is checked, assuming all presets share the same feature
            // layout; a null device, a missing feature or a null preset gives null. An empty
            // FeaturePresets would still throw on index 0.
            var freqTranslationInstance = vha?.GetComponent<IFrequencyTranslationFeature>()?
                                            .FeaturePresets[0]?.FrequencyTranslationGain;

            // Supported if not null
            return freqTranslationInstance != null ;
        }

        #endregion
    }
}
