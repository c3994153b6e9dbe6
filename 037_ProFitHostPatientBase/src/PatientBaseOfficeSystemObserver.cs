/*
 * Shows the patient-base login, database, patient-browser and audiogram dialogs and message boxes,
 * and passes cursor, navigation, session-exit and shutdown requests to the host application. Most
 * UI calls run through the primary interop dispatcher when the bootstrapper has one, and run
 * directly on the calling thread otherwise. The dispatcher is looked up again on every access
 * instead of being stored. Most dialog and message-box methods close the splash screen first.
 * Modal dialogs return their outcome by reading the view model's properties after the dialog
 * closes.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.GlobalViews.AudiogramEditor;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.Main;
using ProFit.Application.Main.Menu;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Configuration;
using ProFit.Host.Common;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui;
using ProFit.OfficeSystem.PatientBase.Ui.Overlays;
using ProFit.OfficeSystem.PatientBase.Ui.PatientBrowser;
using ProFit.OfficeSystem.PatientBase.Ui.Options;
using ProFit.OfficeSystem.PatientBase.Ui.UserManagement;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ProFit.Host.PatientBase
{
    /// <summary>
    /// Implements the patient-base observer interface and inherits modal-dialog support from the
    /// view-model base, which several methods call through this or a new view model.
    /// </summary>
    public class PatientBaseOfficeSystemObserver : PatientBaseViewModelBase, IPatientBaseObserver
    {
        /// <summary>
        /// Read from the bootstrapper on each access, so it can go from null to a dispatcher
        /// between calls. When it is null, callers do their work directly on the current thread.
        /// </summary>
        private Dispatcher Dispatcher
        {
            get
            {
                if (ProFitBootstrapper.Instance.HasPrimaryDispatcher)
                {
                    return ProFitBootstrapper.Instance.PrimaryInteropDispatcher;
                }

                return null;
            }
        }

        /// <summary>
        /// The splash screen is closed before either modal dialog opens. The login data is read
        /// only after the modal dialog returns.
        /// </summary>
        public ILoginData Login(ILogin patientBaseLogin, StartupOperation pbStartupOperation)
        {
            CloseSplashScreen();

            // Account management shows the user-management view with an admin view model. The
            // login data then comes from the login view model nested inside it, not from a
            // separate login dialog.
            if (pbStartupOperation == StartupOperation.AccountManagement)
            {
                var viewModel = new AdminLoginViewModel(patientBaseLogin, pbStartupOperation);
                ShowModalDialog(new UserManagementView(), viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.accountManagement_heading_title), useInspireModalProcessing: false);
                return viewModel.LoginViewModel.LoginData;
            }
            else
            {
                var loginViewModel = new LoginViewModel(patientBaseLogin, pbStartupOperation);
                ShowModalDialog(new LoginView(), loginViewModel, "", useInspireModalProcessing: false);
                return loginViewModel.LoginData;
            }
        }

        /// <summary>
        /// The custom message box returns the label of the clicked button. The dialog counts as
        /// "yes" only when that label matches the translated yes text, so both sides must use the
        /// same translation.
        /// </summary>
        public bool ShowDisabledDatabaseDialog()
        {
            if (SimpleCustomWpfMessageBox.ShowWithCustomButtons(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_databaseIsCurrentlyDisabled) + Environment.NewLine + Environment.NewLine + PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_databaseNotDisabledSetAsCurrent),
                                                                  PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_dialog_warning),
                                                                  PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_yes),
                                                                  isButton1Default: true, 
                                                                  button2Label: PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_no),
                                                                  isButton2Default: false, 
                                                                  icon: CustomMessageBoxIcon.Alert, 
                                                                  automationID: "DisabledDatabaseDialog") == PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_yes))
            {
                try
                {
                    // All SQL databases are removed when the user agrees. The method returns true
                    // even if removal throws, because the catch below swallows the exception.
                    new ProFit.OfficeSystem.PatientBase.Data.SqlDatabaseManager().RemoveAllDatabases();
                }
                catch (Exception) // sql doesn't exist, so nothing to remove
                {
                }
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Goes through ShowUIMessageBox, so the splash screen is closed and the box is shown on
        /// the dispatcher when there is one. The OK result is ignored.
        /// </summary>
        public void ShowSessionTimeOutMessage()
        {
            ShowUIMessageBox(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.patientBase_login_sessionTimeoutMessage),
                                                  PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.patientBase_login_sessionTimeoutTitle),
                                                  MessageBoxButtons.OK,
                                                  CustomMessageBoxIcon.Alert);
        }
        
        public void ShowDeactivatedDatabaseMessage()
        {
            ShowUIMessageBox(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_databaseIsCurrentlyDisabled),
                             PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_dialog_warning),
                             MessageBoxButtons.OK,
                             CustomMessageBoxIcon.Alert);
        }

        public void CreatePatientBaseMenu()
        {
            new PatientBaseMenuManager().CreatePatientBaseMenu();
        }

        public void CheckSyncStatusDisplay()
        {
            SyncStatusViewModel.Instance.CheckSyncStatusDisplay();
        }
        
        /// <summary>
        /// Returns the patient selected in the browser. The selection is read inside the using
        /// block, before the view model is disposed.
        /// </summary>
        public IPatientBasePatient ShowPatientBrowser(IPatientBaseAPI patientBaseApi)
        {
            var view = new TopMostDialog()
            {
                Icon = ProFit.Resources.GlobalResources.IconLoader.IconImageSource,
                ShowSystemMenu = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                SetTopmostOnActivated = false,
            };
            ProFitBootstrapper.Instance.SetTopLevelWindowAsOwner(view);
            using (var viewModel = new PatientBrowserViewModel(patientBaseApi))
            {
                viewModel.ShowModalDialog(new PatientBrowserView(), viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.patientBrowser_dialog_heading), useInspireModalProcessing: true);
                return viewModel.SelectedPatient;
            }
        }

        /// <summary>
        /// callback stays null unless the audiogram editor was opened and its view model asks to
        /// print after it closes. The caller is expected to invoke a non-null callback once this
        /// method has returned.
        /// </summary>
        public void LaunchModule(IPatientBaseAPI patientBaseApi, IPatientBaseModule module, IPatientBaseAction action, out Action callback)
        {
            callback = null;

            // This module ID does two jobs: it creates the API instance below and it filters
            // session actions. Only actions stored under this ID are treated as earlier
            // audiograms.
            const int PatientBaseAudModuleID = 611670;

            // Only modules whose name starts with "zenrovioaud", compared case-insensitively, open
            // the audiogram editor; any other module returns with callback left null and nothing
            // shown.
            if (module.Name.ToLowerInvariant().StartsWith("zenrovioaud"))
            {
                // A separate API instance is built under the audiogram module ID. It reuses the
                // caller's session token and current user ID, and it is given the caller's current
                // patient.
                var pbApi = new PatientBaseAPI(PatientBaseAudModuleID, patientBaseApi.SessionToken, null, patientBaseApi.CurrentUser.Id.ToString(), AppDomain.CurrentDomain.BaseDirectory, null);
                pbApi.SetCurrentPatient(patientBaseApi.CurrentPatient);

                // Collects every action from every session of the patient, keeps only those with
                // the audiogram module ID, and sorts by session date, then by action modification
                // time. Example: an older session whose action was modified later still sorts
                // before a newer session's action, so the newer session's action ends up last.
                List<IPatientBaseAction> patientActions = pbApi.CurrentPatient.Sessions
                    .SelectMany(session => session.Actions, 
                                (session, sessionAction) => new { session, sessionAction })
                    .Where(@t => @t.sessionAction.ModuleId == PatientBaseAudModuleID)
                    .OrderBy(@t => @t.session.SessionDate)
                    .ThenBy(@t => @t.sessionAction.LastModifiedDate)
                    .Select(@t => @t.sessionAction)
                    .ToList();

                string patientName = pbApi.CurrentPatient.FirstName + " " + pbApi.CurrentPatient.LastName;
                var patientData = pbApi.GetPatientData(pbApi.CurrentPatient);
                // The birth date stays empty when the patient data has none, or when its year is
                // 1900 or earlier; a birth date in 1900 gives "".
                var birthDate = "";
                if(patientData.BirthDate != null)
                    if(patientData.BirthDate.Value.Year > 1900)
                        birthDate = patientData.BirthDate.Value.ToShortDateString();
                string todaysDate = DateTime.Now.ToShortDateString();
                
                var viewModel = new AudiogramEditorViewModel(patientName, birthDate, todaysDate);

                // With no earlier audiogram action the editor opens empty. Otherwise the last
                // action in the sorted list, the newest one, supplies the audiogram date, the data
                // and its format.
                if(patientActions.Count() > 0)
                {
                    var sessionAction = patientActions.ToArray()[patientActions.Count() - 1];
                    viewModel.AudiogramDate = sessionAction.LastModifiedDate.ToShortDateString();
                    // The stored format number is cast to the audiogram format enum so the view
                    // model can read the data.
                    viewModel.SetAudiogramData(sessionAction.GetPublicData(), (OfficeSystemAudiogramFormat)sessionAction.DataType.Format);
                }
                
                var view = new AudiogramEditor
                {
                    DataContext = viewModel
                };

                ProFitBootstrapper.Instance.SetTopLevelWindowAsOwner(view);
                // ShowDialog returns a nullable bool. Only an explicit true saves; false and null
                // discard the edits.
                bool? result = view.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    // A new audiogram action is created and saved on every accepted edit; the
                    // action loaded above is left unchanged. It always stores Format200, and its
                    // action group is the current UTC time.
                    var action1 = pbApi.CreateAction(ItemRecordType.Audiogram);
                    action1.DataType.Format = (short)OfficeSystemAudiogramFormat.Format200;
                    action1.ActionGroup = DateTime.UtcNow;
                    action1.SetPublicData(viewModel.GetAudiogramData());
                        
                    action1.Save();
                }
                // Checked whether or not the dialog was accepted, so printing can be requested
                // even after a cancel.
                if (viewModel.ShouldPrintAfterClose)
                {
                    callback = LaunchPrintDialog;
                }
            }
        }

        /// <summary>
        /// Runs the File &gt; Print menu command with the audiogram report as its parameter.
        /// </summary>
        public void LaunchPrintDialog()
        {
            ProFit.Application.Main.Menu.MenuManager.Instance.GetCommand(MenuItemId.File_Print).Execute(Report.Audiogram);
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so result is set before it is compared. The method
        /// returns true only when the box returns the OK or Yes result; any other button, or an
        /// empty result, returns false.
        /// </summary>
        public bool ShowUIMessageBox(string message, string caption, MessageBoxButtons buttons, CustomMessageBoxIcon icon)
        {
            ProFit.Application.Main.Win32.CloseSplashScreen();

            string result = string.Empty;
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    result = DisplayMessageBox(message, caption, buttons, icon);
                }));
            }
            else
            {
                result = DisplayMessageBox(message, caption, buttons, icon);
            }
            if (result.Equals(CustomMessageBoxResult.OK) || result.Equals(CustomMessageBoxResult.Yes))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Both version strings are inserted into the translated format text, patient-base version
        /// as {0} and ProFit version as {1}. Unlike the other message methods, this uses the
        /// standard WPF MessageBox with a single OK button.
        /// </summary>
        public void ShowIncompatiblePatientBaseMessageBox()
        {
            ProFit.Application.Main.Win32.CloseSplashScreen();
            string patientBaseVersion = ProFit.OfficeSystem.PatientBase.PatientBaseLibrary.GetPatientBaseVersion();
            string proFitVersion = VersionNumberProvider.Instance.ProFitDisplayVersion;
            string messageFormat = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_err_incompatiblePatientBase);
            string title = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.splashScreen_errorSamePage_title);
            string formattedMessage = string.Format(CultureInfo.CurrentCulture, messageFormat, patientBaseVersion, proFitVersion);

            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    MessageBox.Show(formattedMessage, title, MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
            else
            {
                MessageBox.Show(formattedMessage, title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Both keys are translated inside the dispatcher call, so the lookup runs on the same
        /// thread that shows the box. The true/false rule is the same as in ShowUIMessageBox.
        /// </summary>
        public bool ShowPatientBaseUiMessageBox(string messageKey, string captionKey, MessageBoxButtons buttons, CustomMessageBoxIcon icon)
        {
            ProFit.Application.Main.Win32.CloseSplashScreen();

            string result = string.Empty;
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    result = DisplayMessageBox(PatientBaseTranslator.GetString(messageKey),
                                               PatientBaseTranslator.GetString(captionKey),
                                               buttons,
                                               icon);
                }));
            }
            else
            {
                result = DisplayMessageBox(PatientBaseTranslator.GetString(messageKey),
                                               PatientBaseTranslator.GetString(captionKey),
                                               buttons,
                                               icon);
            }
            if (result.Equals(CustomMessageBoxResult.OK) || result.Equals(CustomMessageBoxResult.Yes))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The message key is a format string; formatArgs are passed to the translator's formatted
        /// lookup, while the caption key is translated plainly.
        /// </summary>
        public bool ShowFormattedPatientBaseUiMessageBox(string messageFormatKey, string captionKey, MessageBoxButtons buttons, CustomMessageBoxIcon icon, params string[] formatArgs)
        {
            ProFit.Application.Main.Win32.CloseSplashScreen();

            string result = string.Empty;
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    result = DisplayMessageBox(PatientBaseTranslator.GetFormattedString(messageFormatKey, formatArgs),
                                               PatientBaseTranslator.GetString(captionKey),
                                               buttons,
                                               icon);
                }));
            }
            else
            {
                result = DisplayMessageBox(PatientBaseTranslator.GetFormattedString(messageFormatKey, formatArgs),
                                               PatientBaseTranslator.GetString(captionKey),
                                               buttons,
                                               icon);
            }
            if (result.Equals(CustomMessageBoxResult.OK) || result.Equals(CustomMessageBoxResult.Yes))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the data-options view model's ViewResult once the modal dialog has closed.
        /// </summary>
        public string ChooseInactiveDatabaseDialog(DataOptionsStartupMode presentStrippedDownOptions)
        {
            var viewModel = new DataOptionsViewModel(presentStrippedDownOptions);
            viewModel.ShowModalDialog(new DataOptionsView(),
                                      viewModel,
                                      PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.dataOptions_title),
                                      useInspireModalProcessing: false);
            return viewModel.ViewResult;
        }

        /// <summary>
        /// Returns the name of the database upgraded in the dialog, or null when none was upgraded.
        /// </summary>
        public string UpgradeLegacyInactiveDatabaseDialog()
        {
            ChooseLegacyDatabaseViewModel viewModel = new ChooseLegacyDatabaseViewModel(launchedAtStartup: true);
            viewModel.ShowModalDialog(new ChooseLegacyDatabaseView(), viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.dataOptions_title), useInspireModalProcessing: false);
            if (viewModel.SuccessfullyUpgradedDatabaseName != null)
            {
                return viewModel.SuccessfullyUpgradedDatabaseName;
            }
            return null;
        }

        /// <summary>
        /// Returns true only when the upgrade dialog reports an upgraded database name.
        /// </summary>
        public bool ShowLegacyDatabaseUpgradeDialog(string databaseName)
        {
            UpgradeLegacyDatabaseViewModel viewModel = new UpgradeLegacyDatabaseViewModel(databaseName);
            UpgradeLegacyDatabaseView view = new UpgradeLegacyDatabaseView();
            this.ShowModalDialog(view, viewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.upgradeLegacyDatabase_heading), useInspireModalProcessing: false);
            if (viewModel.SuccessfullyUpgradedDatabaseName != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shows the restart notice with a single OK button. Once it is dismissed, this view
        /// model's own dialog is closed, if there is one.
        /// </summary>
        public void ShowRestartRequiredPopupMessage()
        {
            SimpleCustomWpfMessageBox.ShowWithCustomButtons(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.datareconcilliation_restartRequired_messageText),
                                           PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.datareconcilliation_restartRequired_caption),
                                           PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.common_ok),
                                           true,
                                           CustomMessageBoxIcon.OK,
                                           "PatientBaseShutdownDialog",
                                           this.Dialog);
            this.Dialog?.Close();
        }

        /// <summary>
        /// The view model gets the window's ForceClose method so it can close the dialog itself.
        /// Once ShowDialog returns, all four ref arguments are overwritten with the view model's
        /// selections. The target audience and the locale are read through their Name properties,
        /// so both must be set by then.
        /// </summary>
        public void ShowTargetAudienceLocaleDialog(ref string region, ref string country, ref string targetAudience, ref string locale)
        {
            var view = new TopMostDialog()
            {
                Title = "Pro Fit Setup",
                ShowSystemMenu = false,
                RequiresForceClose = true,
                Icon = ProFit.Resources.GlobalResources.IconLoader.IconImageSource,
                ShowInTaskbar = true,
            };
            var viewModel = new TargetAudienceAndLocaleViewModel(view.ForceClose);
            view.Content = new TargetAudienceAndLocaleView() { DataContext = viewModel };
            view.ShowDialog();

            region = viewModel.SelectedRegion;
            country = viewModel.SelectedCountry;
            targetAudience = viewModel.SelectedTargetAudience.Name;
            locale = viewModel.SelectedLocale.Name;
        }

        private void CloseSplashScreen()
        {
            ProFit.Application.Main.Win32.CloseSplashScreen();
        }

        /// <summary>
        /// Restores the main view's cursor, on the dispatcher thread when there is one.
        /// </summary>
        public void RestoreCursor(CursorType cursorType)
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ProFitController.Instance.View.RestoreCursor(cursorType);
                }));
            }
            else
            {
                ProFitController.Instance.View.RestoreCursor(cursorType);
            }
        }

        /// <summary>
        /// Sets the main view's cursor, on the dispatcher thread when there is one.
        /// </summary>
        public void SetCursor(CursorType cursorType)
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ProFitController.Instance.View.SetCursor(cursorType);
                }));
            }
            else
            {
                ProFitController.Instance.View.SetCursor(cursorType);
            }
        }

        /// <summary>
        /// A CancelException from navigation is swallowed only on the dispatcher path. Without a
        /// dispatcher it reaches the caller.
        /// </summary>
        public void NavigateToWelcome()
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        AppController.Instance.NavigateToWelcome();
                    }
                    catch (CancelException)
                    {
                    }
                }));
            }
            else
            {
                AppController.Instance.NavigateToWelcome();
            }
        }

        public bool IsFittingSessionActive()
        {
            return AppController.Instance.IsInFittingSession;
        }

        /// <summary>
        /// Wrapped in a Func&lt;bool&gt; so that the dispatcher's Invoke can return the exit result
        /// to the caller.
        /// </summary>
        public bool AttemptExitSession()
        {
            Func<bool> callback = () =>
            {
                return AppController.Instance.AttemptExitSession();
            };

            if (Dispatcher != null)
            {
                return Dispatcher.Invoke(callback, DispatcherPriority.Normal);
            }
            else
            {
                return callback();
            }
        }

        /// <summary>
        /// Disposes the controller synchronously on the dispatcher thread, then shuts that
        /// dispatcher down. With no dispatcher nothing happens at all, not even the dispose.
        /// </summary>
        public void InvokeShutdown()
        {
            if (Dispatcher != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ProFitController.Instance.Dispose();
                }));

                Dispatcher.InvokeShutdown();
            }
        }

        /// <summary>
        /// Unlike the other methods, this has no direct fallback: without a dispatcher the delegate
        /// is never run.
        /// </summary>
        public void ExecuteOnUIThread(Delegate method, params object[] args)
        {
            Dispatcher?.Invoke(method, args);
        }

        /// <summary>
        /// Every message box is shown with an empty automation ID and null as the last argument.
        /// </summary>
        private string DisplayMessageBox(string message, string caption, MessageBoxButtons buttons, CustomMessageBoxIcon icon)
        {
            return SimpleCustomWpfMessageBox.Show(message, caption, buttons, icon, "", null);
        }
    }
}
