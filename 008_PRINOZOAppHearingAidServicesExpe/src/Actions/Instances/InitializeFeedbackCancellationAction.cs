using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Launches Feedback Cancellation Guided Visit
    /// </summary>
    public class InitializeFeedbackCancellationAction : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// The caller provides this callback; the action changes no settings itself and only asks
        /// the caller to navigate.
        /// </summary>
        private readonly Action<ExpertAssistantCustomAction> _customCallback;
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of the InitializeFeedbackCancellationAction class.
        /// </summary>
        /// <param name="customCallback">The callback to invoke when the action is applied.</param>
        public InitializeFeedbackCancellationAction(Action<ExpertAssistantCustomAction> customCallback)
        {
            // The callback is stored without a null check; a null throws when Apply runs.
            _customCallback = customCallback;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR104FeedbackCancellationFeaturePossiblyPoorPerformanceDescriptionLabel.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR104FeedbackCancellationFeaturePossiblyPoorPerformanceUndo.ToString();

        /// <summary>
        /// Determine whether the action can be applied to the virtual hearing aid.
        /// </summary>
        public bool CanApply => true;

        /// <summary>
        /// Determines if we apply the action binaurally
        /// </summary>
        public bool ApplyBinaurally => false;

        #endregion

        #region Expert Assistant Action Methods

        /// <summary>
        /// Checks if the action can be applied to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to check.</param>
        /// <returns>True if the preset can be changed.</returns>
        public bool IsAvailableForPreset(int presetIndex)
        {
            // Every program is offered this step, since navigation does not depend on the preset.
            return true;
        }

        /// <summary>
        /// Applies the action to the preset with the given index.
        /// </summary>
        /// <param name="presetIndex">The index of the preset to apply the action to.</param>
        /// <returns>An instance of ExpertAssistantActionResult containing the result of the action.</returns>
        public ExpertAssistantActionResult Apply(int presetIndex)
        {
            // presetIndex is ignored; the feedback screen opens once, which is why ApplyBinaurally
            // is false.
            _customCallback(ExpertAssistantCustomAction.NavigateToFeedbackScreen);
            // Returns an empty result right away; what happens on the feedback screen is not
            // reflected in it.
            return new ExpertAssistantActionResult();
        }
        #endregion
    }
}
