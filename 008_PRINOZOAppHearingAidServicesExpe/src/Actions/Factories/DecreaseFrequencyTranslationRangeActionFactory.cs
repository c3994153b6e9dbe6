using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for <see cref="DecreaseFrequencyTranslationRangeAction"/>
    /// </summary>
    public class DecreaseFrequencyTranslationRangeActionFactory : ExpertAssistantActionFactoryBase<DecreaseFrequencyTranslationRangeAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Support is tested through FrequencyTranslationGain, the same check as the gain
            // factory, so both are offered on exactly the same devices; only preset 0 is read, and
            // an empty list throws.
            var freqTranslationInstance = vha?.GetComponent<IFrequencyTranslationFeature>()?
                                            .FeaturePresets[0]?.FrequencyTranslationGain;

            // Supported if not null
            return freqTranslationInstance != null ;
        }

        #endregion
    }
}
