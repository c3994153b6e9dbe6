/*
 * Holds the serial number and editable name for a device-rename dialog, and builds the prompt by
 * formatting a translated template with the serial number. The close command does not close any
 * window itself. It raises CloseCommandExecuted, and whoever subscribes decides what to do.
 */
namespace ProFit.Application.Main.Dialogs.UserPreferences.Wpf;

using ProFit.Framework.Components;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Globalization;
using System.Windows.Input;

public class EditDeviceNameViewModel : PropertyChangedViewModel
{
    public event EventHandler CloseCommandExecuted;

    private DelegateCommand _closeCommand;
    /// <summary>
    /// The command is created on first access and then reused.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new DelegateCommand(ExecuteClose);

    private void ExecuteClose(object obj)
    {
        FireCloseCommandExecuted();
    }

    private void FireCloseCommandExecuted()
    {
        // Nothing happens if no handler is subscribed.
        CloseCommandExecuted?.Invoke(this, new EventArgs());
    }

    public string SerialNumber { get; set; }

    /// <summary>
    /// Computed on every read, but SerialNumber raises no change notification, so it must be set
    /// before the view reads Prompt.
    /// </summary>
    public string Prompt => string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.PFS_UI_Shell_UserPreferencesDialog_EditDeviceNameDialogLblTT), SerialNumber);

    private string _deviceName;
    public string DeviceName
    {
        get => _deviceName;
        set => SetProperty(ref _deviceName, value);
    }
}
