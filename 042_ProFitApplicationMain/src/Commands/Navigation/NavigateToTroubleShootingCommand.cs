using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the trouble shooting tool
    /// </summary>
    internal class NavigateToTroubleShootingCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToTroubleShootingCommand()
            : base(FittingViewId.Troubleshooting)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.TroubleShooting;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.TroubleShooting);
    }
}
