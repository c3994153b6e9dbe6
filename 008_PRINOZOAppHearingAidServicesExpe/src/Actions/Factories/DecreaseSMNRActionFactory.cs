using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for <see cref="DecreaseSMNRAction"/>
    /// </summary>
    public class DecreaseSMNRActionFactory : ExpertAssistantActionFactoryBase<DecreaseSMNRAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Supported when the first preset holds the adjustment the action moves; a null device or a
            // missing feature gives null.
            return vha?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[0]?.SpeechInNoiseGainReductionLevel != null;
        }

        #endregion
    }
}
