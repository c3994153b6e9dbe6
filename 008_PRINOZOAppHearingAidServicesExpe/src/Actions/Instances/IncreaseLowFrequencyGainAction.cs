using System;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Action to increase gain to low frequencies.
    /// </summary>
    public class IncreaseLowFrequencyGainAction : IExpertAssistantAction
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
        /// Create a new instance of the IncreaseLowFrequencyGainAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public IncreaseLowFrequencyGainAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null only fails later, inside Apply.
            _virtualHearingAid = vha;
        }
        #endregion
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR102Gain300Increase.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR102Gain300IncreaseUndo.ToString();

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
            // Every program is offered this step with no per-program condition.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Raises all gains by 2 from 100 to 1250 Hz; 1250 is also the lower bound of the
            // mid-frequency step, so a band at exactly 1250 Hz may be raised by both steps.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, 2, 100, 1250);
        }
        #endregion
        #region Helper functions
        #endregion
    }
}
