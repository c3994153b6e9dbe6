using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.HearingAidLockCode;
using ProFit.Application.Main.Dialogs;
using ProFit.DataTracking;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using System.Windows;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Makes the Hearing Aid Lock Code panel appear.
    /// </summary>
    internal sealed class HearingAidLockCodeDirector : FittingDirector
    {
        #region Construction

        public HearingAidLockCodeDirector(WPFFittingDialog parentDialog) :
            base(parentDialog)
        {
            parentDialog.Title = UITranslator.GetString(ProFitStringKeys.HearingAidLockCode_PanelTitle);
            parentDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            
            // Fixed at 500 by 200 because the view is only shown inside a dialog.
            HostPanel = new HearingAidLockCodeView()
            {
                // XE only supports this view as a dialog, so we give it a hard-coded size.
                Width = 500,
                Height = 200
            };

            var contextProvider = new DataContextServiceProvider(State);
            var preferences = new GeneralTabUserPreferencesFacade();
            // The lock code counts as set when the stored preference is anything other than an
            // empty string.
            HearingAidLockCodeViewModel = new HearingAidLockCodeViewModel(contextProvider, preferences.HearingAidLockCode != string.Empty);

            InitializeDirector();
        }

        #endregion

        #region Show / Hide

        public override void Show()
        {
            // Handler wiring runs only when not yet showing, so repeated Show calls do not
            // subscribe twice.
            if (!IsShowing)
            {
                HearingAidLockCodeViewModel.CloseCommandExecuted += HearingAidLockCodeViewModel_CloseCommandExecuted;
                HearingAidLockCodeViewModel.IsActive = true;
                HostPanel.DataContext = HearingAidLockCodeViewModel;
                Dialog.Content = HostPanel;
                TrackData.TrackHearingAidLockCodeDialogDisplayed();
            }
            // Base call must go after property sets above, so that panel is initialized before being added.
            base.Show();
        }
        /// <summary>
        /// Unsubscribes without checking IsShowing; removing a handler that was never added is
        /// harmless for a C# event.
        /// </summary>
        public override void Hide()
        {
            HearingAidLockCodeViewModel.CloseCommandExecuted -= HearingAidLockCodeViewModel_CloseCommandExecuted;
            HostPanel.DataContext = null;
            HearingAidLockCodeViewModel.IsActive = false;
            // Base call must go after property sets above, so that panel is un-initialized before being removed, 
            // and any threads that use ViewModel can stop before we kill the ViewModel.
            base.Hide();
        }

        /// <summary>
        /// The dialog may already be gone, so it is checked for null before forcing it to close.
        /// </summary>
        private void HearingAidLockCodeViewModel_CloseCommandExecuted(object sender, CloseCommandEventArgs e)
        {
            if (Dialog != null)
            {
                Dialog.ForceClose();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the HearingAidLockCode view model.
        /// </summary>
        public HearingAidLockCodeViewModel HearingAidLockCodeViewModel { get; private set; }

        private HearingAidLockCodeView HostPanel { get; set; }

        #endregion
    }
}
