using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Resources;
using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Enable frequency translation feature.
    /// </summary>
    public class EnableFrequencyTranslationAction : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// Set once in the constructor and never replaced, so every Apply call works on the same
        /// virtual hearing aid.
        /// </summary>
        private readonly IVirtualHearingAid _virtualHearingAid;

        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of the EnableFrequencyTranslationAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public EnableFrequencyTranslationAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; IsAvailableForPreset tolerates a null, but
            // Apply does not.
            _virtualHearingAid = vha;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR101TurningOnFrequencyTranslationDescriptionLabel.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR101TurningOnFrequencyTranslationUndo.ToString();

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => true;

        #endregion

        #region Expert Assistant Action Methods

        /// <summary>
        /// Checks if the action can be applied to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to check.</param>
        /// <returns>True if the preset can be changed.</returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Each null-conditional step returns null instead of throwing when the device or its
            // classification feature is absent, so an unsupported device falls through to
            // available.
            var preset = _virtualHearingAid?.GetComponent<IAdvancedEnvironmentClassificationFeature>()?.FeaturePresets[presetIndex];
            // A null here means the device has no binaural speech-in-noise gain reduction option.
            var binAgr = preset?.IsBinauralSpeechInNoiseGainReductionEnabled;

            // Devices without the binaural speech in noise gain reduction option can always use this action.
            return !(binAgr?.Position ?? false);
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Frequency translation is switched on unconditionally through SetAdjustmentExact;
            // unlike the disable step, no state check is made here beforehand.
            return ExpertAssistantCommonFunctions.SetAdjustmentExact(_virtualHearingAid.GetComponent<IFrequencyTranslationFeature>().FeaturePresets[presetIndex].IsFrequencyTranslationEnabled, true);
        }
        #endregion

        #region Helper functions
        #endregion

    }
}
