using System;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.Resources;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances
{
    /// <summary>
    /// Launches Feedback Cancellation guided visit to change the Feedback Cancellation Feature to Static mode
    /// </summary>
    public class SetFeedbackCancellerToStaticAction : IExpertAssistantAction
    {
        #region Fields
        /// <summary>
        /// Fully qualified System.Action; the action changes no setting itself and only asks the
        /// caller to navigate.
        /// </summary>
        private readonly System.Action<ExpertAssistantCustomAction> _customCallback;
        #endregion

        #region Constructor
        /// <summary>
        /// Create a new instance of the SetFeedbackCancellerToStaticAction class.
        /// </summary>
        /// <param name="customCallback">The callback to invoke when the action is applied.</param>
        public SetFeedbackCancellerToStaticAction(System.Action<ExpertAssistantCustomAction> customCallback)
        {
            // Stored without a null check; a null throws in Apply.
            _customCallback = customCallback;
        }
        #endregion

        #region Expert Assistant Action Properties

        /// <summary>
        /// Gets the resource key that describes this action
        /// </summary>
        public string NameStringKey => DORMEREX2StringKeys.ExpertAssistantSR105FeedbackCancellationFeatureChangeModeToStatic.ToString();

        /// <summary>
        /// Gets resource key that describes this action undo in past tense.
        /// </summary>
        public string UndoStringKey => DORMEREX2StringKeys.ExpertAssistantSR105FeedbackCancellationFeatureChangeModeToStaticUndo.ToString();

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
            // Sends the same navigation request as InitializeFeedbackCancellationAction; the mode
            // change to static happens on that screen, not here.
            _customCallback(ExpertAssistantCustomAction.NavigateToFeedbackScreen);
            // Success only means that navigation was requested.
            return new ExpertAssistantActionResult();
        }
        #endregion
    }
}
