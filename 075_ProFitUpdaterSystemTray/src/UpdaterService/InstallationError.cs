/*
 * Lists the outcomes of an installation attempt: success, cancellation, a failing exit code, or a
 * file that could not be opened.
 */
using ProFit.Framework.Components;
using System.Net.Http;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xaml;

namespace ProFitUpdater.SystemTray.UpdaterService
{
    public enum InstallationError
    {
        None,
        Canceled,
        ExitCodeError,
        FileOpeningError
    }
}
