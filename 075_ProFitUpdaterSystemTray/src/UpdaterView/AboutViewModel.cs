/*
 * Backs the about dialog. It wraps the caller's close action in a command, offers a command that
 * copies the client id to the clipboard, and builds the translated client-id label with the
 * updater name.
 */
using ProFit.Framework.Configuration;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace ProFitUpdater.SystemTray.UpdaterView
{
    public class AboutViewModel : PropertyChangedViewModel
    {
        public AboutViewModel(Action<object> closeAction)
        {
            CloseCommand = new DelegateCommand(closeAction);
            CopyClientIdCommand = new DelegateCommand((param) =>
            {
                // Copies whatever ClientId returns at the moment the command runs, so the value is
                // read fresh each time. The parameter is ignored.
                Clipboard.SetText(ClientId);
            });

        }
        public ICommand CloseCommand { get; }

        public ICommand CopyClientIdCommand { get; }

        public string ClientId
        {
            get
            {
                return UpdaterConfiguration.ClientId2;
            }
        }

        public string ClientIdLabel
        {
            get
            {
                // The translated client-id template has one placeholder, and the translated
                // updater name fills it.
                return string.Format(CultureInfo.CurrentCulture,
                    UITranslator.GetString(ProFitStringKeys.CheckForUpdateView_ClientId),
                    UITranslator.GetString(ProFitStringKeys.UpdaterView_Hi_ProFitUpdater));
            }
        }
    }
}
