/*
 * Keeps at most one update window and one about window open at a time. Each Show method loads
 * resources first. Then, on the UI thread, it either brings the open window back to the front or
 * builds a new window with its view and view model and shows it modally. A flag is true only while
 * that modal call is running, and closing a window is turned into hiding it. Because the work goes
 * through Dispatcher.Invoke and ShowDialog, a caller on another thread waits until the window is
 * dismissed.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Resources.GlobalResources;

using Zenrovio.Shared.Controls.WPF;

using System.Windows;

using Window = System.Windows.Window;
using UpdaterConfiguration = ProFit.Framework.Configuration.UpdaterConfiguration;

namespace ProFitUpdater.SystemTray;

public class WindowManager
{
    private CustomWindow _updaterWindow;

    private bool _updaterWindowShowing;

    private CustomWindow _aboutWindow;

    private bool _aboutWindowShowing;

    /// <summary>
    /// When the window is already open, the update argument is ignored and the existing window is
    /// only restored and activated.
    /// </summary>
    public void ShowUpdateWindow(UpdaterService.Update? update)
    {
        // Resources are loaded for the configured manufacturer, or "Zenrovio" when none is set,
        // before the window is built.
        ProFit.Resources.GlobalResources.ApplicationResourceManager.LoadResources(UpdaterConfiguration.Manufacturer ?? "Zenrovio", false, null);
        System.Windows.Application.Current.Dispatcher.Invoke(
            () =>
            {
                if (_updaterWindowShowing) // The window is already open
                {
                    if (_updaterWindow.WindowState == WindowState.Minimized)
                    {
                        _updaterWindow.WindowState = WindowState.Normal;
                    }

                    _updaterWindow.Activate();

                    return;
                }
                else if (_updaterWindow is not null)
                {
                    _updaterWindow.Closing -= (s, args) => this.HideUpdaterWindow(s, args);
                }

                // A new window and view model are built on every call that finds no window open,
                // so the update passed in always reaches a fresh view model.
                this._updaterWindow = new CustomWindow();
                this._updaterWindow.Closing += (s, args) => this.HideUpdaterWindow(s, args);
                this._updaterWindow.Title = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GuiUpdaterWindowTitle);
                this._updaterWindow.SizeToContent = SizeToContent.WidthAndHeight;
                this._updaterWindow.ResizeMode = ResizeMode.CanMinimize;
                this._updaterWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Only the update window stays above other windows.
                this._updaterWindow.Topmost = true;

                // Handed to the view model so it can bring the window up. If the window is not
                // showing, it is shown modally again, which blocks until that dialog ends, and
                // then it is restored and activated.
                Action<object> activateUpdaterWindowAction = param =>
                {
                    if (!_updaterWindowShowing)
                    {
                        ShowUpdaterWindowAndUpdateShowingVariable();
                    }

                    if (this._updaterWindow.WindowState == WindowState.Minimized)
                    {
                        this._updaterWindow.WindowState = WindowState.Normal;
                    }

                    this._updaterWindow.Activate();
                };

                var view = new UpdaterView.CheckForUpdatesView();
                // The close callback calls Close, which the Closing handler turns into a Hide.
                var viewModel = new UpdaterView.CheckForUpdatesViewModel(_ => this._updaterWindow.Close(), activateUpdaterWindowAction, update);

                view.DataContext = viewModel;
                this._updaterWindow.Content = view;

                ShowUpdaterWindowAndUpdateShowingVariable();
            });
    }

    /// <summary>
    /// The finally clears the flag even when ShowDialog throws, so a later call builds a new window
    /// instead of trying to activate this one.
    /// </summary>
    private void ShowUpdaterWindowAndUpdateShowingVariable()
    {
        try
        {
            _updaterWindowShowing = true;
            _updaterWindow.ShowDialog();
        }
        finally
        {
            _updaterWindowShowing = false;
        }
    }

    public void ShowAboutWindow()
    {
        ProFit.Resources.GlobalResources.ApplicationResourceManager.LoadResources(UpdaterConfiguration.Manufacturer ?? "Zenrovio", false, null);
        ((System.Windows.Application)System.Windows.Application.Current).Dispatcher.Invoke(
            () =>
            {
                if (_aboutWindowShowing) // The window is already open
                {
                    if (_aboutWindow.WindowState == WindowState.Minimized)
                    {
                        _aboutWindow.WindowState = WindowState.Normal;
                    }

                    _aboutWindow.Activate();
                    return;
                }
                else if (_aboutWindow is not null)
                {
                    _aboutWindow.Closing -= (s, args) => this.HideAboutWindow(s, args);
                }

                this._aboutWindow = new CustomWindow();
                this._aboutWindow.Closing += (s, args) => this.HideAboutWindow(s, args);
                this._aboutWindow.Title = ProFit.Framework.Components.UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GuiUpdaterWindowTitle);
                this._aboutWindow.SizeToContent = SizeToContent.WidthAndHeight;
                this._aboutWindow.ResizeMode = ResizeMode.NoResize;
                this._aboutWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                var view = new UpdaterView.AboutView();
                var viewModel = new UpdaterView.AboutViewModel(_ => this._aboutWindow.Close());

                view.DataContext = viewModel;
                this._aboutWindow.Content = view;

                try
                {
                    _aboutWindowShowing = true;
                    // Same flag pattern as the update window: true only while the dialog call
                    // runs.
                    _aboutWindow.ShowDialog();
                }
                finally
                {
                    _aboutWindowShowing = false;
                }
            });
    }

    /// <summary>
    /// Cancelling the close keeps the window object and only hides it; a null event argument skips
    /// the cancel and still hides the window.
    /// </summary>
    private void HideUpdaterWindow(object? sender, System.ComponentModel.CancelEventArgs? e)
    {
        if (e is not null)
        {
            e.Cancel = true;
        }

        this._updaterWindow.Hide();
    }

    private void HideAboutWindow(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (e is not null)
        {
            e.Cancel = true;
        }

        this._aboutWindow.Hide();
    }
}
