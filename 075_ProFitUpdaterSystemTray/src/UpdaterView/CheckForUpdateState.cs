/*
 * Lists the states of an update check as shown in the view, from not started to installing.
 */
namespace ProFitUpdater.SystemTray.UpdaterView
{
    enum CheckForUpdateState
    {
        NotStarted,
        Checking,
        CheckFailed,
        UpdateAvailable,
        NoUpdateAvailable,
        Downloading,
        Downloaded,
        DownloadFailed,
        Installing
    }
}
