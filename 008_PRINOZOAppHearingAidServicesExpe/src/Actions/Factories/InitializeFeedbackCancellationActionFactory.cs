using PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Instances;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.App.HearingAid.Services.ExpertAssistant.Actions.Factories
{
    /// <summary>
    /// Action Factory for <see cref="InitializeFeedbackCancellationAction"/>
    /// </summary>
    public class InitializeFeedbackCancellationActionFactory : ExpertAssistantActionFactoryBase<InitializeFeedbackCancellationAction>
    {
        #region Protected methods

        /// <summary>
        /// Determines whether this virtual hearing aid is supported by the Expert Assistant system's action factories.
        /// </summary>
        /// <param name="vha">The virtual hearing aid the Expert Assistant is running on.</param>
        /// <returns>True if the virtual hearing aid is supported, False otherwise.</returns>
        protected override bool IsSupported(IVirtualHearingAid vha)
        {
            // Feedback cancellation present and the patient not pediatric.
            return ExpertAssistantCommonFunctions.FeedbackCancellerSupported(vha);
        }

        #endregion
    }
}
