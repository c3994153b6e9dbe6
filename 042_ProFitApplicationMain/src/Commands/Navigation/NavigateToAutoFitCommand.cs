using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the AutoFit (UAF) tool
    /// </summary>
    internal class NavigateToAutoFitCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToAutoFitCommand()
            : base(FittingViewId.AutoFit, FittingFeatures.BlueTooth_UAF)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.AutoFit;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.AutoFit);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString("AutoFit_Navigation_Tooltip");
    }
}
