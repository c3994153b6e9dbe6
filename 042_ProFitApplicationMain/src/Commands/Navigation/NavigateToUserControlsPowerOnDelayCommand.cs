using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Power On Delay tool
    /// </summary>
    internal class NavigateToUserControlsPowerOnDelayCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToUserControlsPowerOnDelayCommand()
            : base(FittingViewId.UserControlsPowerOnDelay)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.UserControlsPowerOnDelay;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.PowerOnDelaySettings);

        /// <summary>
        /// Same rule as Assign User Controls: the base check plus support for either user controls
        /// or the paired-device settings button. Keep the two commands in step.
        /// </summary>
        public override bool IsAvailable
        {
            get
            {
                return base.IsAvailable && (CurrentViewManager.Instance.BoundFittingState.SupportsFeature(FittingFeatures.UserControls)
                    || CurrentViewManager.Instance.BoundFittingState.SupportsFeature(FittingFeatures.ShowPairedDeviceSettingsButton));
            }
        }
    }
}
