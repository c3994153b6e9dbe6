using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the Experience Manager tool
    /// </summary>
    internal class NavigateToExperienceManagerCommand : AgeDependentFittingNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToExperienceManagerCommand()
            : base(FittingViewId.Experience)
        {
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.Emap;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.Emap);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => CurrentViewManager.Instance.BoundFittingState.SupportsFeature(FittingFeatures.EMapSyncModeTracking)
            ? UITranslator.GetString(ProFitStringKeys.StatusBar_Emap_Tooltip_SyncModeTrackingDisabled)
            : UITranslator.GetString(ProFitStringKeys.StatusBar_Emap_Tooltip);

        /// <inheritdoc/>
        public override bool IsAvailable
        {
            // Both the age-dependent base check and the birth-date manager must allow the
            // Experience Manager. The tooltip above is chosen separately, from sync-mode tracking
            // support, so a command can be unavailable and still show either tooltip.
            get
            {
                return base.IsAvailable && FittingLogicCore.BirthDateManager.IsExperienceManagerSupported();
            }
        }
    }
}
