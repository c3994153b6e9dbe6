using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the FittingSummaryView window
    /// </summary>
    internal class NavigateToFittingSummaryCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToFittingSummaryCommand()
            : base(FittingViewId.FittingSummary)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.FittingSummary;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.FittingSummary);
    }
}
