using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Tinnitus tool
    /// </summary>
    internal class NavigateToTinnitusCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToTinnitusCommand()
            : base(FittingViewId.TinnitusAccordion, FittingFeatures.Tinnitus)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.Tinnitus;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.Tinnitus);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_Tinnitus_Tooltip);
    }
}
