/*
 * Web link command that opens the remote-programming patient list URL supplied by the cloud
 * service manager. Availability combines the base class check, which uses the
 * UITeleHearPortalAccess feature, with the cloud provider's supported and enabled flags. A change
 * event from the provider makes the command re-announce IsAvailable so bound UI updates.
 */
using ProFit.Application.MVC;
using ProFitStringEnums;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Resources.GlobalResources;
using System;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToTeleHearPortalCommand : NavigateToWebCommandBase
    {
        public NavigateToTeleHearPortalCommand()
            : base(UIActionCategory.None, UIConfigurationFeature.UITeleHearPortalAccess)
        {
            // The handler is attached only if a provider exists when the command is constructed.
            // If it is null at that point, later enable changes never refresh this command.
            if (AppController.Instance.CloudFeatureAvailabilityProvider != null)
            {
                AppController.Instance.CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged += OnIsCloudRemoteProgrammingEnabledChanged;
            }
        }


        /// <summary>
        /// Raises PropertyChanged for IsAvailable, so bindings re-read the getter below.
        /// </summary>
        private void OnIsCloudRemoteProgrammingEnabledChanged(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(this.IsAvailable));
        }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.MainMenu_RP_Provider_Home); // Title Bar String

        protected override string ConnectedToolTip => UITranslator.GetString(ProFitStringKeys.TelehearPortalToolTip);

        /// <summary>
        /// A null provider makes both "== true" checks false, so the command is unavailable without
        /// throwing.
        /// </summary>
        public override bool IsAvailable => base.IsAvailable &&
                                             AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingSupported == true &&
                                             AppController.Instance.CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingEnabled == true;
        /// <summary>
        /// Null when there is no cloud service manager.
        /// </summary>
        protected override string Url => AppController.Instance.CloudServiceManager?.UrlService.GetPatientListUrl();

        public override void Execute(object parameter)
        {
            TrackData.TeleHearPortalLaunched();
            base.Execute(parameter);
        }
    }
}
