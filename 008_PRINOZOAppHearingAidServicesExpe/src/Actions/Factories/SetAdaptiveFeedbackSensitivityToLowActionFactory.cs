using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for <see cref="SetAdaptiveFeedbackSensitivityToLowAction"/>
    /// </summary>
    public class SetAdaptiveFeedbackSensitivityToLowActionFactory : ExpertAssistantActionFactoryBase<SetAdaptiveFeedbackSensitivityToLowAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Feedback cancellation present, the patient not pediatric, and the first preset holds the
            // adjustment the action sets.
            return ExpertAssistantCommonFunctions.FeedbackCancellerSupported(vha)
                && vha.GetComponent<IFeedbackCancellationFeature>().FeaturePresets[0]?.FeedbackCancellationSensitivity != null;
        }

        #endregion
    }
}
