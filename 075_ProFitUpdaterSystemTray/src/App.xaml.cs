/*
 * Runs the updater as a tray application. At startup it configures logging, and it quits at once
 * when the updater is disabled for the machine or the user has turned updating off. Otherwise it
 * makes sure only one process stays resident. The first process gets a tray icon whose menu opens
 * the update and about windows through WindowManager, and it starts a background loop that checks
 * hourly for an update, shows the update window when one is found and prunes old downloads and
 * installer folders. Later processes hand their arguments to the first one and exit. Every exit in
 * this class goes through ExitApplication.
 */
using PRINOZO.Common.Logging;

using log4net;
using log4net.Config;

using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Host.Common;

using ProFitStringEnums;

using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using Application = System.Windows.Application;

namespace ProFitUpdater.SystemTray;

public partial class App : Application
{
    /// <summary>
    /// Created only in the first instance and null until CreateSystemTrayIcon runs, which is why
    /// UpdateSystemTrayIcon and ExitApplication check for null.
    /// </summary>
    private System.Windows.Forms.NotifyIcon _systemTrayIcon;

    private bool _isExit;

    /// <summary>
    /// True only when this process owns the single-instance mutex; ExitApplication uses it to
    /// decide whether there is a pipe server and tray icon to tear down.
    /// </summary>
    private bool _isOnlyInstance;

    private WindowManager _windowManager;

    private SingleInstanceManager _singleInstanceManager;

    private readonly IBasicLog _logger;

    public App()
    {
        _logger = BasicLogManager.GetLogger("Updater");
    }

    /// <summary>
    /// Order matters here. Logging is configured before the first log call, and the translation
    /// context is set before any translated tray text is read. The WindowManager is created before
    /// the SingleInstanceManager, because that constructor rejects an App without one and the
    /// argument handling may open windows through it. Any exception, including the missing settings
    /// file, ends in a logged error and ExitApplication.
    /// </summary>
    [STAThread]
    private async void Updater_Startup(object sender, StartupEventArgs e)
    {
        // Mandatory setup common to all ProFit applications
        AssemblyLoadingHelper.Initialize();

        InitializeLog4NetLogging();
        _logger.Info("Starting ProFitUpdater");

        // Perform checks to determine whether the updater should run
        if (UpdaterConfiguration.UpdaterDisabledForThisMachine())
        {
            _logger.Info("Updater disabled by external file");
            ExitApplication();
            return;
        }

        try
        {
            if (!File.Exists(UpdaterConfiguration.SettingsLocation))
            {
                throw new FileNotFoundException("Updater settings file is missing");
            }

            if (UpdaterConfiguration.AllowUpdaterToKeepProFitUpToDate == false)
            {
                _logger.Info("Updater disabled by user preference");
                ExitApplication();
                return;
            }

            TranslationContext.SetContext(UpdaterConfiguration.TargetAudience, UpdaterConfiguration.Locale);

            _windowManager = new WindowManager();
            _singleInstanceManager = new SingleInstanceManager(this);
            // Returns false in a second process after it has forwarded its arguments, so that
            // process exits below without a tray icon.
            _isOnlyInstance = await _singleInstanceManager.EnforceSingleInstanceAsync(e.Args);

            if (_isOnlyInstance)
            {
                CreateSystemTrayIcon();
                // Returns immediately, because the hourly loop runs on a background task.
                PollForUpdate(onlyRunOnce: false);
            }
            else
            {
                ExitApplication();
            }
        }
        catch (Exception ex)
        {
            _logger.Error("Initialization error", ex);
            ExitApplication();
        }
    }

    /// <summary>
    /// Registers the external setting files, preferring ProFit.config in Documents over the one in
    /// common application data and adding ProFitCustomer.config from Documents either way, then
    /// configures log4net and the PRINOZO log level.
    /// </summary>
    private void InitializeLog4NetLogging()
    {
        string myDocumentsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        string myDocumentsConfigFile = Path.Combine(myDocumentsFolderPath, "ProFit.config");

        if (File.Exists(myDocumentsConfigFile))
        {
            AppConfigSettings.AddExternalSettingFile(myDocumentsConfigFile);
        }
        else
        {
            AppConfigSettings.AddExternalSettingFile(Path.Combine(AppPathManager.CommonApplicationDataDirectory, "ProFit.config"));
        }

        AppConfigSettings.AddExternalSettingFile(Path.Combine(myDocumentsFolderPath, "ProFitCustomer.config"));

        string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        // Set before XmlConfigurator.Configure so the variable already exists when the log4net
        // configuration is read.
        Environment.SetEnvironmentVariable("LOG4NET_COMMONAPPDATA", commonAppData);

        XmlConfigurator.Configure();

        // Add a process id to the log message HEADER
        GlobalContext.Properties["pid"] = Process.GetCurrentProcess().Id;

        string appSettingLogLevel = AppConfigSettings.GetAppSettingFromAnywhere("LogLevel");
        LogLevel logLevel;
        // The setting is matched case-insensitively against LogLevel names; an empty, missing or
        // unrecognised value falls back to Warn.
        if (string.IsNullOrEmpty(appSettingLogLevel) || !Enum.TryParse(appSettingLogLevel, true, out logLevel))
        {
            // Set default to WARN level.
            logLevel = LogLevel.Warn;
        }

        // Start PRINOZO.Common.Logging support for logging
        BasicLogManager.SetLogLevel(logLevel);
        ILog rootLog = LogManager.GetLogger("ProFitUpdater");
        List<ILogConsumer> logConsumers = new List<ILogConsumer>
        {
            new DORMEREX2LogConsumer(rootLog)
        };

        // PRINOZO log messages go to the consumer, which is handed the log4net logger created
        // above; failures inside the dispatcher are reported to DORMEREX2LoggerException.
        LogDispatcher.Start(DORMEREX2LoggerException, logConsumers.ToArray());
    }

    private void DORMEREX2LoggerException(Exception exception)
    {
        _logger.Error("Unhandled PRINOZO logger exception", exception);
    }

    private void CreateSystemTrayIcon()
    {
        _systemTrayIcon = new System.Windows.Forms.NotifyIcon();

        // The icon image is assigned before the icon is made visible.
        SetSystemTrayIconState();
        _systemTrayIcon.Visible = true;

        // Create a double-click handler that displays the window
        _systemTrayIcon.DoubleClick += (s, args) => _windowManager.ShowUpdateWindow(null);

        _systemTrayIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

        // Add a menu option to open the update dialog
        string checkUpdatesFormat = UITranslator.GetString(ProFitStringKeys.GuiUpdaterCheckForUpdateMenuItemFormatText);
        string productName = UITranslator.GetString(ProFitStringKeys.GuiStringProductName);
        // The translated product name is filled into the translated format string using the
        // current culture.
        string checkUpdatesOption = string.Format(CultureInfo.CurrentCulture, checkUpdatesFormat, productName);

        // Double-clicking the icon and this menu item both open the update window with no update
        // passed in.
        _systemTrayIcon.ContextMenuStrip.Items.Add(checkUpdatesOption).Click += (s, args) => _windowManager.ShowUpdateWindow(null);

        // Add a menu option to open the about dialog
        string aboutOption = UITranslator.GetString(ProFitStringKeys.GuiCmdAbout);
        _systemTrayIcon.ContextMenuStrip.Items.Add(aboutOption).Click += (s, args) => _windowManager.ShowAboutWindow();

        // Add a seperator
        _systemTrayIcon.ContextMenuStrip.Items.Add("-");

        // Add a menu option to close the app
        string menuItemExit = UITranslator.GetString(ProFitStringKeys.GuiCmdExit);
        _systemTrayIcon.ContextMenuStrip.Items.Add(menuItemExit).Click += (s, args) => ExitApplication();
    }

    /// <summary>
    /// Refreshes the tray image after the available-update state changes, and builds the whole icon
    /// with its menu if it does not exist yet.
    /// </summary>
    public void UpdateSystemTrayIcon()
    {
        if (_systemTrayIcon == null)
        {
            CreateSystemTrayIcon();
        }
        else
        {
            SetSystemTrayIconState();
        }
    }

    /// <summary>
    /// Uses the update-available image whenever AvailableUpdateVersion holds a non-empty string,
    /// and the plain image when it is null or empty.
    /// </summary>
    private void SetSystemTrayIconState()
    {
        _systemTrayIcon.Icon = string.IsNullOrEmpty(UpdaterConfiguration.AvailableUpdateVersion)
            ? ProFitUpdater.SystemTray.Properties.Resources.ProFitUpdater
            : ProFitUpdater.SystemTray.Properties.Resources.ProFitUpdaterAvailable;
    }

    /// <summary>
    /// True from the moment ExitApplication starts.
    /// </summary>
    public bool IsExit
    {
        get { return _isExit; }
    }

    public WindowManager GetWindowManager
    {
        get { return _windowManager; }
    }

    /// <summary>
    /// Only the first instance created the pipe server, mutex and tray icon, so only it tears them
    /// down. Shutdown is followed by killing the current process, and any failure of Kill is
    /// ignored.
    /// </summary>
    public async void ExitApplication()
    {
        _isExit = true;

        if (_isOnlyInstance)
        {
            await _singleInstanceManager.StopNamedPipeServerAsync();
            _systemTrayIcon?.Dispose();
        }

        Shutdown();
        try
        {
            Process.GetCurrentProcess().Kill();
        }
        catch
        {
            // nothing to do, we are trying to exit
        }
    }

    /// <summary>
    /// Starts a background loop and returns at once. Each pass reloads the configuration and exits
    /// the application if updating has been turned off. It waits an hour without checking when a
    /// check already found nothing today, when a snooze time is still in the future, or when the
    /// found version is the one the user skipped. With onlyRunOnce the loop flag is cleared on the
    /// first pass, so the task ends after that pass's one-hour wait.
    /// </summary>
    public void PollForUpdate(bool onlyRunOnce)
    {
        bool shouldLoop = true;
        // 3,600,000 ms = 60 × 60 × 1000, one hour.
        int delay = 3600000; // 60 minutes

        Task.Run(async () =>
        {
            while (shouldLoop)
            {
                try
                {
                    if (onlyRunOnce)
                    {
                        shouldLoop = false;
                    }

                    UpdaterConfiguration.Reload();

                    if (UpdaterConfiguration.AllowUpdaterToKeepProFitUpToDate == false)
                    {
                        // The exit runs on the UI thread through the dispatcher, and the return
                        // ends this polling task.
                        Application.Current.Dispatcher.Invoke(() => ExitApplication());
                        return;
                    }

                    // Only the date part is compared, so a check that found nothing at 09:00 today
                    // makes every later pass skip until midnight.
                    if (UpdaterConfiguration.LastCheckedForUpdatesWithNoUpdateFound.Date == DateTime.Today)
                    {
                        Thread.Sleep(delay);
                        continue;
                    }

                    if (UpdaterConfiguration.SnoozeCheckForUpdatesUntil > DateTime.Now)
                    {
                        Thread.Sleep(delay);
                        continue;
                    }

                    UpdaterService.Update? proFitUpdate = await UpdaterService.UpdaterService.CheckForUpdateAsync();

                    if (proFitUpdate != null)
                    {
                        if (proFitUpdate.VersionAsString == UpdaterConfiguration.MostRecentlySkippedVersion)
                        {
                            Thread.Sleep(delay);
                            continue;
                        }

                        // Dispatcher.Invoke waits for the window code, which shows the window
                        // modally, so the loop stays here while the update window is open.
                        Application.Current.Dispatcher.Invoke(() => _windowManager.ShowUpdateWindow(proFitUpdate));
                    }

                    // Cleanup runs after every pass that reaches a check, whether or not an update
                    // was found.
                    RemoveOldDownloads();
                    RemoveOldInstallers();

                    Thread.Sleep(delay);
                }
                catch (Exception ex)
                {
                    // Any failure is logged, and the pass waits the full hour before trying again.
                    _logger.Error("Error checking for updates", ex);
                    Thread.Sleep(delay);
                }
            }
        });
    }

    /// <summary>
    /// Keeps the two most recently created files in the download directory and deletes the rest.
    /// With five files the three oldest are deleted, and with two or fewer nothing is.
    /// Subdirectories are not touched, and any error silently ends the cleanup.
    /// </summary>
    private void RemoveOldDownloads()
    {
        try
        {
            if (Directory.Exists(UpdaterConfiguration.DefaultDownloadDirectory))
            {
                DirectoryInfo updateDir = new DirectoryInfo(UpdaterConfiguration.DefaultDownloadDirectory);

                // Take the entire contents of the directory and filter out the 2 most recently created ones
                var versionsToDelete = updateDir
                    .GetFiles()
                    .OrderBy(p => p.CreationTime)
                    .ToArray()
                    .Reverse()
                    .Skip(2)
                    .ToList();

                foreach (var fileInfo in versionsToDelete)
                {
                    if (File.Exists(fileInfo.FullName))
                    {
                        File.Delete(fileInfo.FullName);
                    }
                }
            }
        }
        //If there's any error trying to remove the directory, we just eat it and return
        //We don't want anything related to removing old updates to cause an issue
        catch (Exception)
        {
        }
    }

    private void RemoveOldInstallers()
    {
        try
        {
            // Matches full directory paths whose last part is ProFitSetup, a space and a four-part
            // dotted version.
            string regexString = "^.*ProFitSetup (?<VersionNumber>\\d+\\.\\d+\\.\\d+\\.\\d+)$";
            string commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            var matches = Directory
                .GetDirectories(commonAppData)
                .Select(directory => System.Text.RegularExpressions.Regex.Match(directory, regexString))
                .Where(match => match.Success)
                .OrderByDescending(match => new Version(match.Groups["VersionNumber"].Value))
                .ToList()
                .Skip(2)
                .ToList();

            foreach (var version in matches)
            {
                // A failed delete leaves the remaining folders in place, because the catch wraps
                // the whole loop.
                Directory.Delete(version.Value, true);
            }
        }
        //If there's any error trying to remove the directory, we just eat it and return
        //We don't want anything related to removing old updates to cause an issue
        catch
        {
        }
    }
}
