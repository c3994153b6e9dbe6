/*
 * Web link command for service requests, gated by the UIServiceRequestAccess configuration
 * feature. Its URL is built by the base class's redirect helper for ProFitServiceRequest.aspx, and
 * each launch is tracked first.
 */
using System.Windows;
using ProFitStringEnums;
using ProFit.Resources.GlobalResources;
using ProFit.Framework.Components;
using ProFit.DataTracking;

namespace ProFit.Application.Main.Commands.Navigation
{
    internal class NavigateToServiceRequestCommand : NavigateToWebCommandBase
    {
        public NavigateToServiceRequestCommand()
            : base(UIActionCategory.None, UIConfigurationFeature.UIServiceRequestAccess)
        { }

        public override string Caption => UITranslator.GetString(ProFitStringKeys.ServiceRequestLinkMenuText);

        protected override string ConnectedToolTip => UITranslator.GetString(ProFitStringKeys.ServiceRequestWhenConnected);

        protected override string Url => GetRedirectUrl("ProFitServiceRequest.aspx");

        public override void Execute(object parameter)
        {
            // Recorded with the same tracking call as online ordering, but with "Repair" as the
            // item where the order command uses "Hearing Aid".
            TrackData.TrackOnlineOrderFormLaunched("Product Services", "Repair");
            base.Execute(parameter);
        }
    }
}
