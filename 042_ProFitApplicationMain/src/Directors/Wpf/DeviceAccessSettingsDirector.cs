/*
 * Hosts the device access settings view in a fitting dialog. The constructor sets the dialog title
 * and builds the service provider, the view model and the view. The view model is told whether the
 * general user preferences hold a non-empty hearing aid lock code. Show, when the director goes
 * from hidden to showing, puts the panel in the dialog, activates the view model and subscribes to
 * its close event, which force-closes the dialog. Hide removes that subscription and deactivates
 * the view model.
 */
using System;
using System.Windows;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Application.Main.Dialogs;
using ProFit.Framework.Utils;
using ProFit.Application.FittingViews;
using ProFitStringEnums;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class DeviceAccessSettingsDirector : FittingDirector
    {
        #region Properties

        private DataContextServiceProvider ServiceProvider { get; set; }

        private DeviceAccessSettingsView HostPanel { get; set; }

        protected DeviceAccessSettingsViewModel ViewModel { get; private set; }

        #endregion

        #region Class Constructor

        public DeviceAccessSettingsDirector(WPFFittingDialog parentDialog)
            : base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringKeys.DeviceAccessSettings_Title);

            // The same provider instance is passed twice to the view model below.
            ServiceProvider = new DataContextServiceProvider(State);

            var generalTabUserPreferencesFacade = new GeneralTabUserPreferencesFacade();

            ViewModel = new DeviceAccessSettingsViewModel(
                ServiceProvider, 
                generalTabUserPreferencesFacade.HearingAidLockCode != string.Empty,
                ServiceProvider);
            
            HostPanel = new DeviceAccessSettingsView { DataContext = ViewModel };
        }

        #endregion

        #region PublicMethods

        public override void Show()
        {
            if (IsShowing == false)
            {
                Dialog.Content = HostPanel;

                ViewModel.IsActive = true;

                // Subscribed only when going from hidden to showing, and removed in Hide, so each
                // Show and Hide pair leaves at most one handler.
                ViewModel.CloseDialogEvent += ViewModel_CloseDialogEvent;

                // Called on each show from hidden; the override only calls the base method.
                InitializeDirector();
            }

            base.Show();
        }

        private void ViewModel_CloseDialogEvent(object sender, EventArgs e)
        {
            // ForceClose closes the dialog when the view model raises its close event.
            Dialog.ForceClose();
        }

        public override void Hide()
        {
            // Unsubscribes before deactivating, so a close raised during deactivation does not
            // reach this director.
            ViewModel.CloseDialogEvent -= ViewModel_CloseDialogEvent;
            ViewModel.IsActive = false;

            base.Hide();
        }

        protected override void InitializeDirector()
        {
            base.InitializeDirector();
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
