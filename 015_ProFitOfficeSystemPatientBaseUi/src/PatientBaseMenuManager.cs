/*
 * Builds the PatientBase menu and hands it to the host application's main view, then handles each
 * item's click. Admin-only entries (user options, export) are added only when the current role is
 * Admin. The Sync Now entry is added only for a cloud-enabled active database. Most entries open a
 * modal dialog, launch a configured link, or export clients to an .xlsx file. The Sync Now item is
 * kept in a field so that network availability changes, raised outside the UI thread, can enable
 * or disable it through its Dispatcher.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ProFit.Application.Main;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.Resources.GlobalResources;
using ProFit.OfficeSystem.PatientBase.Ui.Export;
using ProFit.OfficeSystem.PatientBase.Ui.Options;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using ProFitStringEnums;
using ProFit.Host.Common;

namespace ProFit.OfficeSystem.PatientBase.Ui
{

    public class PatientBaseMenuManager
    {
        /// <summary>
        /// Holds the Sync Now item. It stays null unless CreatePatientBaseMenu found a
        /// cloud-enabled active database, and the network handler uses it to toggle the item.
        /// </summary>
        private MenuItem _syncNowItem;

        #region Menu Support

        /// <summary>
        /// The order of the Items.Add calls is the order shown in the menu; the first separator is
        /// always added, and the second only with the admin export entry.
        /// </summary>
        public void CreatePatientBaseMenu()
        {
            MenuItem pbHostedMenu = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB01));
            pbHostedMenu.SubmenuOpened += PbHostItem_SubmenuOpened;

            // A null PatientBaseRoot.Instance is treated the same as a non-admin role, so neither
            // admin entry is added.
            if (PatientBaseRoot.Instance != null && PatientBaseRoot.Instance.CurrentUserRole == PatientBaseRole.Admin)
            {
                MenuItem pbUserOptions = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB010));
                pbUserOptions.Click += UserOptions_Click;
                pbHostedMenu.Items.Add(pbUserOptions);
            }

            MenuItem pbSyncOptions = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB011));
            pbSyncOptions.Click += SyncOptions_Click;
            pbHostedMenu.Items.Add(pbSyncOptions);

            MenuItem pbDataOptions = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB012));
            pbDataOptions.Click += DataOptions_Click;
            pbHostedMenu.Items.Add(pbDataOptions);

            Separator seperator1 = new Separator();
            pbHostedMenu.Items.Add(seperator1);

            if (PatientBaseRoot.Instance != null && PatientBaseRoot.Instance.CurrentUserRole == PatientBaseRole.Admin)
            {
                MenuItem pbExportItem = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB050));
                pbExportItem.Click += ExportItem_Click;
                pbHostedMenu.Items.Add(pbExportItem);

                Separator seperator = new Separator();
                pbHostedMenu.Items.Add(seperator);
            }

            // Sync Now needs an active database whose IsCloudEnabled is true; a null database, a
            // null flag or false all leave it out.
            var activeDb = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
            if (activeDb != null)
            {
                if (activeDb.IsCloudEnabled.HasValue)
                {
                    if (activeDb.IsCloudEnabled.Value)
                    {
                        _syncNowItem = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Menu_SyncNow));
                        // The initial enabled state comes from current network availability, and
                        // the event subscription below keeps it current afterwards.
                        _syncNowItem.IsEnabled = NetworkInterface.GetIsNetworkAvailable();
                        // NetworkAvailabilityChanged is a static event, so this handler stays
                        // subscribed independently of the menu item's lifetime.
                        NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
                        _syncNowItem.Click += SyncNow_Click;
                        pbHostedMenu.Items.Add(_syncNowItem);
                    }
                }
            }

            MenuItem pbUpdatePasswordItem = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB025));
            pbUpdatePasswordItem.Click += ChangePassword_Click;
            pbHostedMenu.Items.Add(pbUpdatePasswordItem);

            MenuItem pbWebAdminItem = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB08));
            pbWebAdminItem.Click += WebAdminItem_Click;
            pbHostedMenu.Items.Add(pbWebAdminItem);

            MenuItem pbHelpItem = CreateMenuItem(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB07));
            pbHelpItem.Click += HelpItem_Click;
            pbHostedMenu.Items.Add(pbHelpItem);

            // The menu is handed to the main view only after every item has been added.
            ProFitController.Instance.View.AddMenuItem(pbHostedMenu);
        }

        /// <summary>
        /// Lets an admin save all clients as an Excel file chosen through a save dialog; any
        /// failure during export or writing is logged and shown as a warning instead of being
        /// thrown.
        /// </summary>
        private void ExportItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new Microsoft.Win32.SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                    DefaultExt = ".xlsx",
                    FileName = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Menu_Export_Filename),
                    Filter = string.Format(CultureInfo.InvariantCulture, "{0} (*.xlsx)|*.xlsx", PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Menu_Export_TypeExcel))
                };

                if (dlg.ShowDialog() == true)
                {
                    Mouse.OverrideCursor = null;
                    // The export is built as a stream and copied whole into the file;
                    // FileMode.Create overwrites a file that already exists at the chosen path.
                    using (var ms = ExportLauncher.ExportClientsToStream())
                    using (var file = new FileStream(dlg.FileName, FileMode.Create, FileAccess.Write))
                        ms.WriteTo(file);
                    
                    SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Menu_Export_Success), PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB050), MessageBoxButtons.Ok, CustomMessageBoxIcon.ProFit);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged here, at Debug level, not the full
                // exception.
                BasicLogManager.GetLogger(typeof (PatientBaseMenuManager)).Debug(String.Format(CultureInfo.InvariantCulture, "PB PatientBaseMenuManager.ExportItem_Click() - Error message = {0}", ex.Message));
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Error_Export), PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB333), MessageBoxButtons.Ok, CustomMessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on success, cancel and failure alike, so the override cursor is cleared
                // whatever happened.
                Mouse.OverrideCursor = null;
            }
        }

        private MenuItem CreateMenuItem(string text)
        {
            return new MenuItem { Header = text };
        }

        private void PbHostItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
        }

        private void ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            OpenChangePasswordWindow();
        }

        private void HelpItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A missing or empty PatientBaseHelp setting makes the item do nothing.
                // UseShellExecute lets the shell open the value with its default handler, for
                // example a browser for a web address.
                string link = ConfigurationManager.AppSettings["PatientBaseHelp"];
                if (!String.IsNullOrEmpty(link))
                {
                    Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
                // Ignore it. It is better not to leave a stray dialog box up for the user to dismiss.
            }
        }

        private void WebAdminItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same pattern as the help item, using the PatientBaseWebsite setting.
                string link = ConfigurationManager.AppSettings["PatientBaseWebsite"];
                if (!String.IsNullOrEmpty(link))
                {
                    Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
                }
            }
            catch (Exception)
            {
                // Ignore it. It is better not to leave a stray dialog box up for the user to dismiss.
            }
        }

        private void UserOptions_Click(object sender, RoutedEventArgs e)
        {
            // The user, sync and data items all open the same options container and differ only in
            // the MaintenanceMode that selects its page.
            OpenMaintenanceWindow(MaintenanceMode.Users);
        }

        private void SyncOptions_Click(object sender, RoutedEventArgs e)
        {
            OpenMaintenanceWindow(MaintenanceMode.Sync);
        }

        private void DataOptions_Click(object sender, RoutedEventArgs e)
        {
            OpenMaintenanceWindow(MaintenanceMode.Data);
        }

        private void SyncNow_Click(object sender, RoutedEventArgs e)
        {
            TopMostDialog dialog = new TopMostDialog()
            {
                Icon = IconLoader.IconImageSource,
                SetTopmostOnActivated = false,
                ShowSystemMenu = false
            };

            ProFitBootstrapper.Instance.SetTopLevelWindowAsOwner(dialog);

            // The view model is disposed by the using block after ShowModalDialog returns.
            using (var vm = new SyncingDataViewModel())
            {
                vm.ShowModalDialog(new SyncingDataView(), vm, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.SyncAndDataTransfer),
                    true, false, true);
            }
        }

        /// <summary>
        /// Wraps the view model in using so it is disposed once the modal options dialog has
        /// returned.
        /// </summary>
        private void OpenMaintenanceWindow(MaintenanceMode mode)
        {
            using (var vm = new OptionsContainerViewModel(mode))
            {
                vm.ShowModalDialog(new OptionsContainerView(), vm, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB03), true, false, true);
            }
            
        }

        private void OpenChangePasswordWindow()
        {
            // Assumes PatientBaseRoot.Instance and its current user are set. The username is
            // filled in and made read-only, so the dialog changes only the signed-in user's
            // password.
            var vm = new ChangePasswordOverlayViewModel() 
            { 
                Username = PatientBaseRoot.Instance.CurrentPatientBaseUser.Username,
                IsUsernameReadOnly = true
            };
            
            vm.ShowModalDialog(new ChangePasswordOverlayView(), vm, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PB025), true, false, true);
        }

        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // The event can arrive on a background thread, so the update is queued on the item's
            // Dispatcher. The null-conditional skips the update when no Sync Now item was created.
            _syncNowItem?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => UpdateNetworkStatus(e.IsAvailable)));
        }

        private void UpdateNetworkStatus(bool isAvailable)
        {
            // Runs on the UI thread through the BeginInvoke above; e.g. when the network drops,
            // IsAvailable is false and the item greys out.
            _syncNowItem.IsEnabled = isAvailable;
        }

        #endregion
    }
}
