using System;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Action to increase gain between 1875 and 9750 Hz.
    /// </summary>
    public class IncreaseHighFrequencyGain1875to9750Action : IExpertAssistantAction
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
        /// Create a new instance of the IncreaseHighFrequencyGain1875to9750Action class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public IncreaseHighFrequencyGain1875to9750Action(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null only fails later, inside Apply.
            _virtualHearingAid = vha;
        }
        #endregion
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR102Gain3125Increase.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR102Gain3125IncreaseUndo.ToString();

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
            // Raises all gains by 2 for bands from 1875 to 9750 Hz; the name key is shared with
            // the 3125 to 16000 Hz step, so both show the same text.
            return ExpertAssistantCommonFunctions.AllGainsDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, 2, 1875, 9750);
        }
        #endregion
        #region Helper functions
        #endregion
    }
}
