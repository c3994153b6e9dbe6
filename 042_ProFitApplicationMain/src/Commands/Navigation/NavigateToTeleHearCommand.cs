/*
 * Offers the TeleHear tool in navigation only when the cloud feature provider reports remote
 * programming as supported and enabled and at least one supported fitting instrument has cloud
 * connectivity. The constructor subscribes to the enabled-changed event, and the handler
 * re-announces IsAvailable so bound navigation items query it again.
 */
using System.Linq;
using PRINOZO.TeldeLia.Definition.ProductStructures;

using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Navigation
{
    /// <summary>
    /// Command to navigate to the TeleHear tool
    /// </summary>
    internal class NavigateToTeleHearCommand : FittingViewNavigationCommandBase
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavigateToTeleHearCommand()
            : base(FittingViewId.TeleHear)
        {
            // The subscription is made once, at construction, and only if the provider exists and
            // reports support at that time; otherwise this class raises no IsAvailable change when
            // the enabled state changes.
            if (AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingSupported ?? false)
            {
                AppController.Instance.CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged += OnIsCloudRemoteProgrammingEnabledChanged;
            }
        }

        private void OnIsCloudRemoteProgrammingEnabledChanged(object sender, System.EventArgs e)
        {
            // Only the notification is raised here; the actual value is recomputed by the
            // IsAvailable getter.
            OnPropertyChanged(nameof(IsAvailable));
        }

        /// <summary>
        /// The type of view corresponding to this command.
        /// </summary>
        public override ProFit.Application.MVC.FittingViewType ViewType => ProFit.Application.MVC.FittingViewType.TeleHear;

        /// <summary>
        /// The caption to display.
        /// </summary>
        public override string Caption => UITranslator.GetString(ProFitStringKeys.TeleHear);

        /// <summary>
        /// The tooltip to display
        /// </summary>
        public override string ToolTip => UITranslator.GetString(ProFitStringKeys.StatusBar_TeleHear_Tooltip);

        public override bool IsAvailable
        {
            get
            {
                if (base.IsAvailable)
                {
                    if (AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingSupported ?? false)
                    {
                        // The null-conditional on the provider keeps this check from throwing, and
                        // a missing bound fitting state also makes the item unavailable.
                        if ((AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingEnabled ?? false)
                            && CurrentViewManager.Instance.BoundFittingState != null)
                        {
                            // Any stops at the first instrument whose connectivity capabilities
                            // include the SupportsCloud flag; an empty instrument collection gives
                            // false.
                            return CurrentViewManager.Instance.BoundFittingState.SupportedFittingInstruments.Any(i => i.VirtualHearingAid.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.SupportsCloud));
                        }
                    }
                }
                // Reached when the base item is unavailable, cloud remote programming is
                // unsupported or disabled, or no fitting state is bound.
                return false;
            }
        }
    }
}
