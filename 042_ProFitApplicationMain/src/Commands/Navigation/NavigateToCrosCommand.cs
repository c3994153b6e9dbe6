using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the CROS tool
    /// </summary>
    internal class NavigateToCrosCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToCrosCommand()
            : base(FittingViewId.CrosBiCros, FittingFeatures.Cros)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => FittingViewType.Cros;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.CROSandBiCROS);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_Cros_Tooltip);
    }
}
