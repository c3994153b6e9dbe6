/*
 * Shows LE Audio accessory Bluetooth pairing instructions in a fitting dialog. The constructor
 * names the dialog for UI automation after the view type, creates the host view and view model,
 * and takes the dialog title from the view model; Show then hooks them into the dialog.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.FittingViews.WirelessConfiguration.AccessoryViews.LEAudioAccessoryViews;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class LEAudioAccessoryPairingInstructionsDirector : FittingDirector
    {
        private readonly AccessoryBluetoothPairingInstructionsView _hostPanel;

        private readonly LEAudioAccessoryPairingInstructionsViewModel _viewModel;

        public LEAudioAccessoryPairingInstructionsDirector(WPFFittingDialog parentDialog, FittingViewType viewType) : base(parentDialog)
        {
            // The AutomationId is the enum member name of viewType.
            parentDialog.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, viewType.ToString());

            this._hostPanel = new AccessoryBluetoothPairingInstructionsView();

            _viewModel = new LEAudioAccessoryPairingInstructionsViewModel(parentDialog);

            parentDialog.Title = _viewModel.DialogTitle;
        }

        public override void Show()
        {
            // Content is assigned only when the dialog is not already showing, so repeated Show
            // calls do not reset it.
            if (!IsShowing)
            {
                _hostPanel.DataContext = _viewModel;
                Dialog.Content = _hostPanel;
            }

            base.Show();
        }
    }
}
