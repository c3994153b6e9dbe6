using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Feedback Canceller tool
    /// </summary>
    internal class NavigateToFeedbackCancellerCommand : AgeDependentFittingNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToFeedbackCancellerCommand()
            : base(FittingViewId.FeedbackCanceller, FittingFeatures.NotchTuning)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.FeedbackCancellerTool;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.FeedbackCanceller);

        /// <summary>
        /// Available only when the base check passes and the birth-date manager reports that
        /// feedback canceller initialization is supported. The base check runs first, so the
        /// birth-date manager is consulted only when the base allows the tool.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return base.IsAvailable && FittingLogicCore.BirthDateManager.IsFBCInitializationSupported;
            }
        }
    }
}
