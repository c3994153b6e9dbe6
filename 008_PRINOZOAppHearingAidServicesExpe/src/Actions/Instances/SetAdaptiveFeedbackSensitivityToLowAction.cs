using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Set Feedback Cancellation Feature to low sensitivity adaptive mode
    /// </summary>
    public class SetAdaptiveFeedbackSensitivityToLowAction : IExpertAssistantAction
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
        /// Create a new instance of the SetAdaptiveFeedbackSensitivityToLowAction class.
        /// </summary>
        /// <param name="vha">The virtual hearing aid to apply actions to.</param>
        public SetAdaptiveFeedbackSensitivityToLowAction(IVirtualHearingAid vha)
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
        public string NameStringKey => 
            DORMEREX2StringKeys.ExpertAssistantSR106FeedbackCancellationFeatureIncreaseThreshold.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => 
            DORMEREX2StringKeys.ExpertAssistantSR106FeedbackCancellationFeatureIncreaseThresholdUndo.ToString();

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
            // Offered for every program; a sensitivity that is already low is handled in Apply.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // No null checks, so the device must have a feedback cancellation feature and
            // presetIndex must be within FeaturePresets.
            var fcPreset = _virtualHearingAid.GetComponent<IFeedbackCancellationFeature>().FeaturePresets[presetIndex];
 
            // Already low, so report that nothing more can be done instead of recording a change
            // that does nothing.
            if(fcPreset.FeedbackCancellationSensitivity.Position == FeedbackCancellationSensitivity.Low)
            {
                return new ExpertAssistantActionResult("Fitting_ExpertAssistant_ExpertAssistantManager_NoFurtherAdjustments");
            }

            // Only reached when the sensitivity was something other than low.
            fcPreset.FeedbackCancellationSensitivity.Position = FeedbackCancellationSensitivity.Low;


            // An empty result marks a real change that can be undone.
            return new ExpertAssistantActionResult();
    }
        #endregion
    }
}
