using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Resources;
using DORMEREX2StringKeys = PRINOZO.Resources.DORMEREX2StringKeys;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Disable frequency translation feature.
    /// </summary>
    public class DisableFrequencyTranslationAction : IExpertAssistantAction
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
        /// Create a new instance of the DisableFrequencyTranslationAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public DisableFrequencyTranslationAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null fails at the GetComponent call in
            // Apply.
            _virtualHearingAid = vha;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR101TurningTheFrequencyTranslationOffDescriptionLabel.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR101TurningTheFrequencyTranslationOffUndo.ToString();
        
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
            // Offered for every program; whether anything changes depends on the current switch
            // state, checked in Apply.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Reads the preset directly with no null checks, so this assumes the device has a
            // frequency translation feature and presetIndex is within FeaturePresets.
            IFrequencyTranslationFeaturePreset freqTranslationFeaturePreset = _virtualHearingAid.GetComponent<IFrequencyTranslationFeature>().FeaturePresets[presetIndex];

            // Only a switch that is currently on is turned off; this avoids recording a change
            // that did nothing.
            if (freqTranslationFeaturePreset.IsFrequencyTranslationEnabled.Position)
            {
                freqTranslationFeaturePreset.IsFrequencyTranslationEnabled.Position = false;
                // An empty result means the switch was actually turned off.
                return new ExpertAssistantActionResult();
            }

            // Already off, so the step reports that no further adjustment is possible instead of
            // writing the same value again.
            return new ExpertAssistantActionResult("Fitting_ExpertAssistant_ExpertAssistantManager_NoFurtherAdjustments");
        }
        #endregion

        #region Helper functions
        #endregion
    }
}
