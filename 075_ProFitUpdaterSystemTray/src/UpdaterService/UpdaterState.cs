/*
 * Defines the stages an update moves through, from checking to installed or error, and whether it
 * is a patch or a full install.
 */
using ProFit.Framework.Components;


namespace ProFitUpdater.SystemTray.UpdaterService
{
    public enum UpdaterState
    {
        None,
        CheckForUpdate,
        UpdatesFound,
        Downloading,
        Downloaded,
        Extracted,
        Installing,
        Installed,
        Error
    };

    public enum UpdateType
    {
        Patch,
        FullInstall
    }
}
