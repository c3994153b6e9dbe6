using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Verify and Comfort tool
    /// </summary>
    internal class NavigateToVerifyComfortCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToVerifyComfortCommand()
            : base(FittingViewId.VerifyComfort, FittingFeatures.VerifyAndComfort)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.VerifyAndComfort;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.VerifyComfort);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_VerifyComfort_Tooltip);
    }
}
