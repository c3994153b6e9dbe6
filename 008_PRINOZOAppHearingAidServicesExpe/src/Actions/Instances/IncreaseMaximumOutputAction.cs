using System;
using PRINOZO.Resources;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Action to increase maximum output
    /// </summary>
    public class IncreaseMaximumOutputAction : IExpertAssistantAction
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
        /// Create a new instance of the IncreaseMaximumOutputAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public IncreaseMaximumOutputAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null only fails later, inside Apply.
            _virtualHearingAid = vha;
        }
        #endregion
        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR103MaximumOutputIncrease.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR103MaximumOutputIncreaseUndo.ToString();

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
            //Always available
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // int.MinValue and int.MaxValue as bounds cover every band, so maximum output rises by
            // 1 across the whole frequency range.
            return ExpertAssistantCommonFunctions.MaxOutputDeltaAdjustmentByFrequency(_virtualHearingAid, presetIndex, 1, int.MinValue, int.MaxValue);
        }
        #endregion
        #region Helper functions
        #endregion
    }
}
