/*
 * Navigates to the certification data transfer fitting view, and can run only while the active
 * view is a fitting view with a live fitting. It is shown when the unrestricted read rule is
 * enabled or the UI configuration supports wireless certificates. It listens for user preference
 * changes, so a change of connection type raises a property-changed notice that makes bindings
 * read IsAvailable again.
 */
using ProFit.Application.FittingViews;
using ProFit.Application.MVC;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Resources;
using ProFitStringEnums;

namespace ProFit.Application.Main.Commands.Menu
{
    internal class OpenDeviceAccessSettingsCommand : ActiveViewDependentCommandBase
    {
        public OpenDeviceAccessSettingsCommand(Framework.Components.UIActionCategory uiActionCategory)
            : base(uiActionCategory)
        {
            UserPreferencesManagerProxy.Manager.UserPreferenceChanged += OnUserPreferenceChanged;
        }

        private void OnUserPreferenceChanged(UserPreference userPreference)
        {
            if (userPreference == UserPreference.ConnectionType)
            {
                // Only ConnectionType triggers the notice, and other preferences arriving through
                // the same event are ignored.
                OnPropertyChanged(nameof(IsAvailable));
            }
        }

        public override string Caption
        {
            get
            {
                return $"{Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ProFit_Device_Access_Settings)}...";
            }
        }

        public override bool IsAvailable => DeviceAccessSettingsViewModel.UnrestrictedReadRuleEnabled()
            || Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(Resources.GlobalResources.UIConfigurationFeature.WirelessCertificates);

        public override bool CanExecute(object parameter)
        {
            if (base.CanExecute(parameter))
            {
                IFittingView activeView = AppController.Instance.ActiveView as IFittingView;

                if (activeView != null)
                {
                    // An active view that is not an IFittingView, or a fitting view without a live
                    // fitting, leaves the command disabled.
                    return activeView.Model.IsThereALiveFitting;
                }
            }

            return false;
        }

        public override void Execute(object parameter)
        {
            AppController.Instance.NavigateToFitting(FittingViewType.CERTIFICATION_DATA_TRANSFER_LOGIC);
        }
    }
}
