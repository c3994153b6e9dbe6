using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Assign User Controls tool
    /// </summary>
    internal class NavigateToUserControlsAssignUserControlsCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToUserControlsAssignUserControlsCommand()
            : base(FittingViewId.UserControlsAssignUserControls)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.UserControlsAssignUserControls;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.UserControls);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_UserControls_Tooltip);

        /// <summary>
        /// Available when the base check passes and the bound fitting state supports either user
        /// controls or the paired-device settings button. Either feature alone is enough.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                // The same feature pair gates the Power On Delay command, so a change here usually
                // belongs there too.
                return base.IsAvailable && (CurrentViewManager.Instance.BoundFittingState.SupportsFeature(FittingFeatures.UserControls) 
                    || CurrentViewManager.Instance.BoundFittingState.SupportsFeature(FittingFeatures.ShowPairedDeviceSettingsButton));
            }
        }
    }
}
