/*
 * Names the update lifecycle events and user choices recorded by the updater.
 * LogEventForUpdateAsync sends a member's name as text, so renaming a member changes the value the
 * web API receives.
 */
using ProFit.Framework.Components;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    public enum UpdateEvent
    {
        CheckForUpdates,
        CheckForNewApplications,
        DownloadStarted,
        DownloadError,
        DownloadCompleted,
        DownloadCanceled,
        ActivationStarted,
        ActivationError,
        ActivationCompleted,
        ActivationCanceled,
        UpdateDownloadedUserChoiceInstallNow,
        UpdateDownloadedUserChoiceRemindNextTimeInspireCloses,
        UpdateDownloadedUserChoiceRemindTomorrow,
        UpdateDownloadedUserChoiceRemindNextWeek,
        UpdateDownloadedUserChoiceDeleteUpdate,
        UpdateDownloadedUserChoiceReDownloadUpdate,
        UpdateSkipped,
        UpdateDownloadDeferredRemindMeTomorrow,
        UpdateDownloadDeferredRemindMeNextWeek,
        UpdateDownloadDeferredRemindMeAfterProFitCloses
    }
}
