using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Decrease Noise Removal (Single Microphone Noise Reduction)
    /// </summary>
    public class DecreaseSMNRAction : IExpertAssistantAction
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
        /// Create a new instance of the DecreaseSMNRAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public DecreaseSMNRAction(IVirtualHearingAid vha)
        {
            // The value is stored without a null check; a null only fails later, when Apply passes
            // it to the helper.
            _virtualHearingAid = vha;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey =>
            DORMEREX2StringKeys.ExpertAssistantSR112DecreaseNoiseRemovalSmnrDescriptionLabel.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => 
            DORMEREX2StringKeys.ExpertAssistantSR112DecreaseNoiseRemovalSmnrUndo.ToString();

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
            // No per-program condition applies here; every program is offered this step.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // Passes -1 to lower noise reduction by one step, which mirrors the +1 in
            // IncreaseSingleMicNoiseReductionAction; the two must stay opposite in sign so that
            // one undoes the other.
            return ExpertAssistantCommonFunctions.SingleMicrophoneNoiseReductionAdjustmentOffset(_virtualHearingAid, presetIndex, -1);
        }

        #endregion


        #region Helper functions
        #endregion

    }
}
