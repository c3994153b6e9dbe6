using System;
using System.Text;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.GlobalViews.Toast;
using ProFit.Application.Main.Commands;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.OfficeSystem;
using System.Windows.Automation;
using System.Threading.Tasks;

namespace ProFit.Application.Main
{
    public class ApplySettingsDialogFactory
    {
        /// <summary>
        /// Used to create a dialog for the Apply Settings Dialog, which can then be displayed.
        /// Contains content as well as sizing information
        /// </summary>
        /// <returns>The constructed apply settings dialog</returns>
        public WPFDialog Build(IOfficeSystemFittingSession session, CommunicationsViewModel commViewModel)
        {
            // The same view instance gets an automation id below, so it is kept in a local before
            // being set as content.
            var content = new ApplySettingsView();
            var dialog = new WPFDialog
            {
                Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Communications_Title),
                Content = content,
                MinWidth = 1020,
                MaxWidth = 1310,
                MaxHeight = 873,
                SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                DataContext = new ApplySettingsViewModel(session, commViewModel),
                ResizeMode = System.Windows.ResizeMode.NoResize,
                RecenterOnResize = true,
            };

            // Set automation ids for testing
            dialog.SetValue(AutomationProperties.AutomationIdProperty, "ApplySettingsDialog");
            content.SetValue(AutomationProperties.AutomationIdProperty, "ApplySettingsToast");

            // Register events that will close the dialog
            ((HearingAidsCommandBase)commViewModel.LaunchSessionConnectCommand).Executed += executed;
            ((HearingAidsCommandBase)commViewModel.LaunchUpdateFirmwareCommand).Executed += executed;

            // A normal close releases the current programmer and stops discovery; a forced close
            // skips this because it comes from a launched connect or firmware command that still
            // needs the programmer.
            dialog.Closed += (s, e) =>
            {
                // Never leave dangling event handlers
                ((HearingAidsCommandBase)commViewModel.LaunchSessionConnectCommand).Executed -= executed;
                // Unsubscribing here matters because the commands outlive the dialog; a stale
                // handler would force-close a dialog that is already gone.
                ((HearingAidsCommandBase)commViewModel.LaunchUpdateFirmwareCommand).Executed -= executed;

                // remove the current programmer if the dialog was not force closed
                if (!dialog.WasCloseForced)
                {
                    AppController.Instance.CommunicationsController.ProgrammerManager.SetCurrentProgrammer(null);
                    commViewModel.StopWirelessDiscovery();

                    // give the discover some time to cleanup its discovered programmer
                    Task.Run(() =>
                    {
                        // Cleanup runs off the UI thread after discovery is stopped, so the dialog
                        // can close without waiting for it.
                        AppController.Instance.CommunicationsController.CleanupAllNonFittingProgrammers();
                    });
                }
            };

            // Local function to close the dialog
            void executed(object? sender, EventArgs e)
            {
                // ForceClose marks the close as forced, so the Closed handler leaves the current
                // programmer in place.
                dialog.ForceClose();
            }

            return dialog;
        }
    }
}
