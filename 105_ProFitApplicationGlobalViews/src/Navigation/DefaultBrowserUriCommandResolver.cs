/*
 * Turns a uri string into a command whose execution passes that string to
 * BrowserLaunchHelper.LaunchDefaultBrowser.
 */
using System;
using System.Windows.Input;
using ProFit.Application.GlobalViews.Utils;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.GlobalViews.Navigation;

/// <summary>
/// Resolves an IUriCommand into a ICommand that launches the uri in the default browser app.
/// </summary>
public class DefaultBrowserUriCommandResolver : IUriCommandResolver
{
    /// <summary>
    /// Returns a command. Invoking the command will invoke the uri command.
    /// </summary>
    /// <param name="uri">An implementation of IUriCommand.</param>
    /// <returns>Returns a command. Invoking the command will navigate to the uri command resource.</returns>
    public ICommand ResolveCommand(string uri)
    {
        // The uri is captured when the command is built, and the command parameter x is ignored.
        // Convert.ToString on a string returns it unchanged, so a null uri reaches the helper as
        // null.
        return new DelegateCommand(x =>
            BrowserLaunchHelper.LaunchDefaultBrowser(
                Convert.ToString(uri, System.Globalization.CultureInfo.InvariantCulture)));
    }
}
