/*
 * Drives the check-for-updates dialog through one state value, _updateState, which decides which
 * panel, title and OK caption the view shows. The constructor picks the start state: an installer
 * already fully on disk, an update passed in, or a fresh asynchronous check. The OK command
 * branches on the user's install choice and on the state. It can retry the check, start a
 * background download, launch the installer and exit, or snooze and close. DownloadManager events
 * feed the progress percentage and move the state to Downloaded or DownloadFailed. Every change
 * goes through SetUpdateState, which refreshes the bindings and the OK button.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFitStringEnums;
using ProFitUpdater.SystemTray.UpdaterService;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace ProFitUpdater.SystemTray.UpdaterView
{
    /// <summary>
    /// View Model to Control the Download and Install controls.
    /// </summary>
    public class CheckForUpdatesViewModel : PropertyChangedViewModel
    {
        #region Private Variables

        /// <summary>
        /// Null when no update is known. CheckForUpdateAsync clears it before each query, so
        /// HasUpdate, ShowOk, UpdateTitle and the installer path all follow it.
        /// </summary>
        private Update _update;
        /// <summary>
        /// Written only by SetUpdateState, which also raises notifications for every bound
        /// property.
        /// </summary>
        private CheckForUpdateState _updateState;
        /// <summary>
        /// Invoked on the UI thread when a download completes.
        /// </summary>
        private Action<object> _activateAction;
        /// <summary>
        /// Holds 0 to 100 from download progress and is reset to 0 at each download start.
        /// </summary>
        private int _totalPercent;
        private UpdateInstallChoice _updateInstallChoice;

        #endregion Private Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckForUpdatesViewModel" /> class.
        /// </summary>
        /// <param name="closeAction">The close action.</param>
        public CheckForUpdatesViewModel(Action<object> closeAction, Action<object> activateAction, Update update)
        {
            _activateAction = activateAction;
            _update = update;
            // The order matters here. An installer already on disk and at least as large as the
            // update's first file goes straight to Downloaded. With no update,
            // GetUpdateExecutablePath returns an empty string, so File.Exists is false and the &&
            // skips AllBytesAreDownloaded.
            if (File.Exists(GetUpdateExecutablePath()) && AllBytesAreDownloaded())
            {
                SetUpdateState(CheckForUpdateState.Downloaded);
            }
            else if (update != null)
            {
                SetUpdateState(CheckForUpdateState.UpdateAvailable);
            }
            else
            {
                SetUpdateState(CheckForUpdateState.Checking);
                // A constructor cannot await, so the check runs unawaited. It yields at its
                // one-second delay and reports later states through SetUpdateState. OkCommand is
                // still null here, which is why SetUpdateState calls it null-conditionally.
                CheckForUpdateAsync();
            }

            // The can-execute delegate below enables OK only in UpdateAvailable, Downloaded,
            // DownloadFailed and CheckFailed. Inside each choice, the state selects the concrete
            // action.
            OkCommand = new DelegateCommand(async (e) =>
                    {
                        switch (_updateInstallChoice)
                        {
                            case UpdateInstallChoice.Now:
                                // With Now, OK after a failed check retries the check rather than
                                // downloading.
                                if (_updateState == CheckForUpdateState.CheckFailed)
                                {
                                    await CheckForUpdateAsync();
                                }
                                else if (_updateState == CheckForUpdateState.Downloaded)
                                {
                                    var executablePath = GetUpdateExecutablePath();
                                    // The installer file is checked again because the Downloaded
                                    // state may have been set earlier than this click.
                                    if (File.Exists(executablePath))
                                    {
                                        await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                                            UpdateEvent.UpdateDownloadedUserChoiceInstallNow);
                                        System.Diagnostics.Process.Start(executablePath);
                                        SetUpdateState(CheckForUpdateState.Installing);
                                        // The installer is already running, so the deferred run
                                        // after the main program closes is cleared.
                                        UpdaterConfiguration.RunUpdaterOnNextProFitClose = false;
                                        // Delete the last checked and skip update date times.
                                        UpdaterConfiguration.LastCheckedForUpdatesWithNoUpdateFound = DateTime.MinValue;
                                        UpdaterConfiguration.SnoozeCheckForUpdatesUntil = DateTime.MinValue;
                                        closeAction(null);
                                        // Invoke runs Shutdown on the UI thread and waits for it.
                                        // Environment.Exit(0) then ends the process with exit code
                                        // 0.
                                        Application.Current.Dispatcher.Invoke(() =>
                                        {
                                            Application.Current.Shutdown();
                                        });

                                        Environment.Exit(0);
                                    }
                                    else
                                    {
                                        // The not-found text is formatted with the updater name.
                                        // The check is then rerun, so the state reflects what the
                                        // service currently offers.
                                        SimpleCustomWpfMessageBox.Show(
                                            string.Format(CultureInfo.CurrentCulture,
                                                UITranslator.GetString(ProFitStringKeys
                                                    .CheckForUpdatesViewModel_InstallerNotFound),
                                                UpdaterName),
                                            UITranslator.GetString(ProFitStringKeys
                                                .CheckForUpdatesViewModel_RestartUpdate));
                                        await CheckForUpdateAsync();
                                    }
                                }
                                else
                                {
                                    // Only UpdateAvailable and DownloadFailed reach this point, so
                                    // Now starts the download or retries it.
                                    await StartDownloadAsync();
                                }
                                break;
                            case UpdateInstallChoice.Tomorrow:
                                // The deferral is logged only when an update was offered. The
                                // snooze below is set in every enabled state.
                                if (_updateState == CheckForUpdateState.UpdateAvailable)
                                {
                                    await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                                        UpdateEvent.UpdateDownloadDeferredRemindMeTomorrow);
                                }

                                // DateTime.Today.AddDays(1) is the start of tomorrow, so checks
                                // stay snoozed for the rest of today.
                                UpdaterConfiguration.SnoozeCheckForUpdatesUntil = DateTime.Today.AddDays(1);
                                UpdaterConfiguration.RunUpdaterOnNextProFitClose = false;
                                closeAction(null);
                                break;
                            case UpdateInstallChoice.NextWeek:
                                if (_updateState == CheckForUpdateState.UpdateAvailable)
                                {
                                    await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                                        UpdateEvent.UpdateDownloadDeferredRemindMeNextWeek);
                                }

                                // DayOfWeek counts Sunday as 0, so 1 minus it is the distance to
                                // Monday, and zero or negative values move a week on. Wednesday
                                // (3) gives -2, plus 7 is 5. Sunday (0) gives 1, which is
                                // tomorrow. Monday (1) gives 0, plus 7 is 7, a full week ahead.
                                var daysUntilMonday = 1 - (int)DateTime.Today.DayOfWeek;
                                if (daysUntilMonday <= 0)
                                {
                                    daysUntilMonday += 7;
                                }

                                UpdaterConfiguration.SnoozeCheckForUpdatesUntil = DateTime.Today.AddDays(daysUntilMonday);

                                UpdaterConfiguration.RunUpdaterOnNextProFitClose = false;
                                closeAction(null);
                                break;
                            case UpdateInstallChoice.AfterInspireCloses:
                                if (_updateState == CheckForUpdateState.UpdateAvailable)
                                {
                                    await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                                        UpdateEvent.UpdateDownloadDeferredRemindMeAfterProFitCloses);
                                }

                                // This choice flags a run when the main program next closes. It
                                // also snoozes regular checks until tomorrow.
                                UpdaterConfiguration.RunUpdaterOnNextProFitClose = true;
                                UpdaterConfiguration.SnoozeCheckForUpdatesUntil = DateTime.Today.AddDays(1);
                                closeAction(null);
                                break;
                            case UpdateInstallChoice.SkipThisVersion:
                                if (_updateState == CheckForUpdateState.UpdateAvailable)
                                {
                                    await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                                        UpdateEvent.UpdateSkipped);
                                }

                                // Only the version string is recorded. No snooze is set and
                                // RunUpdaterOnNextProFitClose is left unchanged.
                                UpdaterConfiguration.MostRecentlySkippedVersion = _update.VersionAsString;
                                closeAction(null);
                                break;
                        }
                    },
                (e) =>
                {
                    // OK is disabled while Checking, Downloading or Installing, and when no update
                    // is available.
                    return _updateState == CheckForUpdateState.UpdateAvailable ||
                           _updateState == CheckForUpdateState.Downloaded ||
                           _updateState == CheckForUpdateState.DownloadFailed ||
                           _updateState == CheckForUpdateState.CheckFailed;
                });
            // Close invokes the caller's close action with the parameter the view passes.
            CloseCommand = new DelegateCommand(closeAction);

            // Install later logs its own event and snoozes until tomorrow. Unlike the OK choices,
            // it leaves RunUpdaterOnNextProFitClose unchanged. It reads _update.Id, so it relies
            // on an update being present.
            InstallLaterCommand = new DelegateCommand(async (param) =>
            {
                await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id,
                    UpdateEvent.UpdateDownloadedUserChoiceRemindTomorrow);
                UpdaterConfiguration.SnoozeCheckForUpdatesUntil = DateTime.Today.AddDays(1);
                closeAction(null);
            });
        }

        /// <summary>
        /// Treats the download as complete when the local file is at least the declared size of the
        /// update's first file. Callers test File.Exists first, because FileInfo.Length throws for
        /// a missing file. For example, a 10,485,760-byte file against a size of 10,485,760 gives
        /// true, and one byte fewer gives false.
        /// </summary>
        private bool AllBytesAreDownloaded()
        {
            // Only the first file of the update is considered. With no update, the
            // null-conditional yields null and the method returns false.
            var updateFile = _update?.Files[0];
            if (updateFile == null)
            {
                return false;
            }

            var filename = GetUpdateExecutablePath();
            var size = updateFile.Size;

            var fileInfo = new FileInfo(filename);
            return fileInfo.Length >= Convert.ToInt64(size);
        }

        #endregion Constructors

        /// <summary>
        /// Gets/sets the command which is fired when the user taps the close button.
        /// </summary>
        public ICommand CloseCommand { get; private set; }

        /// <summary>
        /// Gets/sets the command which is fired when the user taps the OK button.
        /// </summary>
        public DelegateCommand OkCommand { get; private set; }

        /// <summary>
        /// Gets or sets the install later command.
        /// </summary>
        /// <value>The install later command.</value>
        public ICommand InstallLaterCommand { get; private set; }

        /// <summary>
        /// The translated updater name, which also fills the placeholder in the formatted messages
        /// below.
        /// </summary>
        public string UpdaterName
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.UpdaterView_Hi_ProFitUpdater);
            }
        }

        /// <summary>
        /// Each message property fills its translated template's single placeholder with the
        /// updater name.
        /// </summary>
        public string SearchingForUpdatesMessage
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.UpdaterView_SearchingForUpdates), UITranslator.GetString(ProFitStringKeys.UpdaterView_Hi_ProFitUpdater));
            }
        }

        public string UnableToCheckErrorMessage
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.UpdaterView_UnableToCheckForUpdates), UITranslator.GetString(ProFitStringKeys.UpdaterView_Hi_ProFitUpdater));
            }
        }

        public string DownloadFailedMessage
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.UpdaterView_DownloadFailedErrorMessage), UITranslator.GetString(ProFitStringKeys.UpdaterView_Hi_ProFitUpdater));
            }
        }

        /// <summary>
        /// Each Is* flag tests one state value, so at most one of them is true at a time.
        /// </summary>
        public bool IsCheckingForUpdate
        {
            get
            { return _updateState == CheckForUpdateState.Checking; }
        }

        public bool IsUpdateAvailable
        {
            get { return _updateState == CheckForUpdateState.UpdateAvailable; }
        }

        public bool IsNoUpdateAvailable
        {
            get { return _updateState == CheckForUpdateState.NoUpdateAvailable; }
        }

        public bool IsDownloadInProgress
        {
            get { return _updateState == CheckForUpdateState.Downloading; }
        }

        public bool IsDownloadComplete
        {
            get
            {
                return _updateState == CheckForUpdateState.Downloaded;
            }
        }

        public bool IsInstalling
        {
            get
            {
                return _updateState == CheckForUpdateState.Installing;
            }
        }

        public bool IsCheckFailed
        {
            get
            {
                return _updateState == CheckForUpdateState.CheckFailed;
            }
        }

        public bool IsDownloadFailed
        {
            get
            {
                return _updateState == CheckForUpdateState.DownloadFailed;
            }
        }

        /// <summary>
        /// The error icon covers both failure states, the failed check and the failed download.
        /// </summary>
        public bool ShowErrorIcon
        {
            get
            {
                return _updateState == CheckForUpdateState.DownloadFailed ||
                       _updateState == CheckForUpdateState.CheckFailed;
            }
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                // Downloading and Installing append the update title, which is empty when no
                // update is known. NotStarted and any unlisted value give an empty title.
                switch (_updateState)
                {
                    case CheckForUpdateState.CheckFailed:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckFailed);
                    case CheckForUpdateState.Checking:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_Checking);
                    case CheckForUpdateState.Downloaded:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_Downloaded);
                    case CheckForUpdateState.DownloadFailed:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_DownloadFailed);
                    case CheckForUpdateState.Downloading:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_Downloading) + " " + UpdateTitle;
                    case CheckForUpdateState.Installing:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_Installing) + " " + UpdateTitle;
                    case CheckForUpdateState.NotStarted:
                        return string.Empty;
                    case CheckForUpdateState.NoUpdateAvailable:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_NoUpdateAvailable);
                    case CheckForUpdateState.UpdateAvailable:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_UpdateAvailable);
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the download progress.
        /// </summary>
        /// <value>The download progress.</value>
        public int TotalPercent
        {
            get { return _totalPercent; }
            set
            {
                // TotalPercentText is derived from _totalPercent, so its change is raised
                // explicitly.
                SetProperty(ref _totalPercent, value);
                RaisePropertyChanged(nameof(TotalPercentText));
            }
        }

        /// <summary>
        /// Gets the download progress text.
        /// </summary>
        /// <value>The download progress text.</value>
        public string TotalPercentText
        {
            get
            {
                // The translated template receives the percentage as a culture-formatted integer,
                // for example 37.
                return string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_TotalPercentText),
                    _totalPercent.ToString(CultureInfo.CurrentCulture));
            }
        }

        /// <summary>
        /// Gets or sets the user's install choice.
        /// </summary>
        /// <value>The install choice.</value>
        public UpdateInstallChoice UpdateInstallChoice
        {
            get
            {
                return _updateInstallChoice;
            }
            set
            {
                // The OK caption depends on the choice, so OkText is notified as well.
                SetProperty(ref _updateInstallChoice, value);
                RaisePropertyChanged(nameof(OkText));
            }
        }

        public string OkText
        {
            get
            {
                // In UpdateAvailable and in the default case, the caption follows the choice. Now
                // and SkipThisVersion have their own text, and Tomorrow, NextWeek and
                // AfterInspireCloses all show the Later text. The failed states show try again,
                // and Downloaded shows install now whatever the choice.
                switch (_updateState)
                {
                    case CheckForUpdateState.UpdateAvailable:
                        return _updateInstallChoice switch
                        {
                            UpdateInstallChoice.Now => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_Now),
                            UpdateInstallChoice.SkipThisVersion => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_SkipThisVersion),
                            _ => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_Later)
                        };
                    case CheckForUpdateState.CheckFailed:
                    case CheckForUpdateState.DownloadFailed:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_TryAgain);
                    case CheckForUpdateState.Downloaded:
                        return UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_InstallNow);
                    default:
                        return _updateInstallChoice switch
                        {
                            UpdateInstallChoice.Now => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_Now),
                            UpdateInstallChoice.SkipThisVersion => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_SkipThisVersion),
                            _ => UITranslator.GetString(ProFitStringKeys.CheckForUpdatesView_CheckForUpdates_Later)
                        };
                }
            }
        }

        public string CloseText
        {
            get
            {
                return UITranslator.GetString(ProFitStringKeys.Close);
            }
        }

        public bool IsCloseDefault
        {
            get
            {
                // Close is the default button only when the check found nothing to install.
                return _updateState == CheckForUpdateState.NoUpdateAvailable;
            }
        }

        /// <summary>
        /// Gets the update title.
        /// </summary>
        /// <value>The update title.</value>
        public string UpdateTitle
        {
            get
            {
                // Never null, because a missing update or title becomes an empty string.
                return _update?.Title ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the update description.
        /// </summary>
        /// <value>The update description.</value>
        public string UpdateDescription
        {
            get
            {
                // Unlike UpdateTitle, this returns null when no update is known.
                return _update?.Description;
            }
        }

        /// <summary>
        /// Gets the size of the update.
        /// </summary>
        /// <value>The size of the update.</value>
        public string UpdateSize
        {
            get
            {
                // The size text is produced by Update.GetUpdateByteSizeText and is only requested
                // when an update exists.
                return _update == null ? string.Empty : Update.GetUpdateByteSizeText(_update);
            }
        }

        public bool HasUpdate
        {
            get
            {
                return _update != null;
            }
        }

        public bool ShowOk
        {
            // OK is shown when there is an update to act on, or after a failed check so the user
            // can retry.
            get { return _update != null || _updateState == CheckForUpdateState.CheckFailed; }
        }

        /// <summary>
        /// Builds the local installer path from the download directory and the file name at the end
        /// of the first file's Url. For example, a Url ending in /update.exe gives
        /// DefaultDownloadDirectory combined with update.exe. With no update or no Url, GetFileName
        /// receives null and the method returns an empty string.
        /// </summary>
        private string GetUpdateExecutablePath()
        {
            var downloadDirectory = UpdaterConfiguration.DefaultDownloadDirectory;
            var filePath = _update?.Files[0]?.Url;
            var fileName = Path.GetFileName(filePath);
            if (string.IsNullOrEmpty(fileName))
            {
                return string.Empty;
            }

            return Path.Combine(downloadDirectory, fileName);
        }

        /// <summary>
        /// _update is cleared before the query, so nothing from a previous result shows while
        /// checking. The one-second delay keeps the Checking state on screen for at least that
        /// long. The decision afterwards matches the constructor, except that no result gives
        /// NoUpdateAvailable. Any exception is logged and gives CheckFailed.
        /// </summary>
        private async Task CheckForUpdateAsync()
        {
            try
            {
                SetUpdateState(CheckForUpdateState.Checking);
                _update = null;
                await Task.Delay(1000);
                _update = await UpdaterService.UpdaterService.CheckForUpdateAsync();
                if (File.Exists(GetUpdateExecutablePath()) && AllBytesAreDownloaded())
                {
                    SetUpdateState(CheckForUpdateState.Downloaded);
                }
                else if (_update != null)
                {
                    SetUpdateState(CheckForUpdateState.UpdateAvailable);
                }
                else
                {
                    SetUpdateState(CheckForUpdateState.NoUpdateAvailable);
                }
            }
            catch (Exception ex)
            {
                ProFit.Framework.Components.BasicLogManager.GetLogger(GetType()).Error("Error checking for updates", ex);
                SetUpdateState(CheckForUpdateState.CheckFailed);
            }
        }

        private async Task StartDownloadAsync()
        {
            // Downloading is set before awaiting the log call, so the progress panel appears at
            // once and OK is disabled for the whole download.
            SetUpdateState(CheckForUpdateState.Downloading);
            await UpdaterService.UpdaterService.LogEventForUpdateAsync(_update.Id, UpdateEvent.DownloadStarted);
            TotalPercent = 0;
            UpdateInstallChoice = UpdateInstallChoice.Now;
            // The download runs on an unawaited thread-pool task, so this method returns once the
            // task is queued. Progress and the final state arrive only through the event handlers.
            // A fresh DownloadManager is created per download, with all three events wired before
            // QueueUpdate and StartDownload.
            _ = Task.Run(() =>
            {
                var downloadDirectory = UpdaterConfiguration.DefaultDownloadDirectory;
                // The download directory is created with the permissions
                // CreateFolderWithPermissionsForEveryone applies, and only when it does not
                // already exist.
                if (!Directory.Exists(downloadDirectory))
                {
                    DownloadManager.CreateFolderWithPermissionsForEveryone(downloadDirectory);
                }

                var downloadManager = new DownloadManager();
                downloadManager.DownloadCompleted += DownloadManager_DownloadCompleted;
                downloadManager.DownloadProgress += DownloadManager_DownloadProgress;
                downloadManager.DownloadError += DownloadManager_DownloadError;

                downloadManager.QueueUpdate(_update, downloadDirectory);

                downloadManager.StartDownload();
            });
        }

        private void DownloadManager_DownloadCompleted(object sender, DownloadCompletedEventArgs e)
        {
            // The handler is synchronous, so the async log call goes through AsyncHelper.RunSync
            // before the state becomes Downloaded.
            AsyncHelper.RunSync(() => UpdaterService.UpdaterService.LogEventForUpdateAsync(e.UpdateId, UpdateEvent.DownloadCompleted));
            SetUpdateState(CheckForUpdateState.Downloaded);
            // Dispatcher.Invoke runs the activate action on the UI thread, whichever thread raised
            // the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _activateAction(null);
            });
        }

        private void DownloadManager_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            // The percentage is truncated to an integer. For example, 3,000,000 of 8,000,000 bytes
            // is 0.375 times 100, which is 37.5 and is stored as 37.
            TotalPercent = (int)((((double)e.SessionBytesDownloaded) / e.SessionBytesTotal) * 100);
        }

        /// <summary>
        /// This is async void because it is an event handler. The failed state appears one second
        /// after the error event is logged.
        /// </summary>
        private async void DownloadManager_DownloadError(object sender, DownloadErrorEventArgs e)
        {
            await UpdaterService.UpdaterService.LogEventForUpdateAsync(e.UpdateId, UpdateEvent.DownloadError);
            await Task.Delay(1000);
            SetUpdateState(CheckForUpdateState.DownloadFailed);
        }

        /// <summary>
        /// A null property name tells WPF that all properties changed, so every Is* flag, Title,
        /// OkText and ShowOk refresh together. FireCanExecuteChanged makes the OK button re-query
        /// its enabled state.
        /// </summary>
        private void SetUpdateState(CheckForUpdateState state)
        {
            _updateState = state;
            OkCommand?.FireCanExecuteChanged();
            OnPropertyChanged((string)null);
        }
    }
}
