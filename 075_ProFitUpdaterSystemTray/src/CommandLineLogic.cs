/*
 * Turns an argument list into an action: no arguments runs one update check, a first argument of
 * About or CheckForUpdates opens that window on the UI thread, and any other value does nothing.
 */
namespace ProFitUpdater.SystemTray;

using System.Windows;

public static class CommandLineLogic
{
    public static void ProcessStartupArgsAndOpenAppropriateDialog(string[] startupArgs)
    {
        WindowManager windowManager = ((App)Application.Current).GetWindowManager;

        if (startupArgs.Length == 0)
        {
            ((App)Application.Current).PollForUpdate(true);
            return;
        }

        switch (startupArgs[0])
        {
            case "About":
                Application.Current.Dispatcher.Invoke(() => windowManager.ShowAboutWindow());
                break;
            case "CheckForUpdates":
                Application.Current.Dispatcher.Invoke(() => windowManager.ShowUpdateWindow(null));
                break;
        }
    }
}
