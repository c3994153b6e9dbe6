using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Accessories tool
    /// </summary>
    internal class NavigateToAccessoriesCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToAccessoriesCommand()
            : base(FittingViewId.Accessories, FittingFeatures.ControlAccessory, FittingFeatures.ControlAccessoryControlDevice)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => SupportedFeature == FittingFeatures.ControlAccessory
            ? ProFit.Application.MVC.FittingViewType.ControlAccessoryTool
            : ProFit.Application.MVC.FittingViewType.ControlAccessoryControlDeviceTool;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.ControlAccessory);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => SupportedFeature == FittingFeatures.ControlAccessory
            ? UITranslator.GetString(ProFitStringKeys.StatusBar_ControlAccessoryTool_Tooltip)
            : UITranslator.GetString(ProFitStringKeys.StatusBar_ControlAccessoryControlDeviceTool_Tooltip);
    }
}
