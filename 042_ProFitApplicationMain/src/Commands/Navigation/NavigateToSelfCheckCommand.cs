using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Self Check window
    /// </summary>
    internal class NavigateToSelfCheckCommand : AgeDependentFittingNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToSelfCheckCommand()
            : base(FittingViewId.SelfCheck, FittingFeatures.SelfCheck)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.SelfCheck;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.SelfCheck);

        /// <summary>
        /// Whether this navigation item is available.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable;
    }
}
