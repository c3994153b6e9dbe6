/*
 * Shows accessory Bluetooth pairing instructions in a fitting dialog. The constructor sets the
 * dialog's automation id to the view type name, creates the host view and a view model told
 * whether the mini remote mic is supported, and copies the view model's title to the dialog. Show
 * then binds and installs the view.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.WirelessConfiguration;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class ParisBluetoothPairingInstructionsDirector : FittingDirector
    {
        private readonly AccessoryBluetoothPairingInstructionsView _hostPanel;

        private readonly ParisBluetoothPairingInstructionsViewModel _viewModel;

        public ParisBluetoothPairingInstructionsDirector(WPFFittingDialog parentDialog, FittingViewType viewType, bool isMiniRemoteMicSupported = true) : base(parentDialog)
        {
            parentDialog.SetValue(System.Windows.Automation.AutomationProperties.AutomationIdProperty, viewType.ToString());

            this._hostPanel = new AccessoryBluetoothPairingInstructionsView();

            // isMiniRemoteMicSupported defaults to true when callers omit it.
            _viewModel = new ParisBluetoothPairingInstructionsViewModel(parentDialog, isMiniRemoteMicSupported);

            parentDialog.Title = _viewModel.DialogTitle;
        }

        public override void Show()
        {
            // Skipped while the dialog is already showing, leaving the current content as it is.
            if (!IsShowing)
            {
                _hostPanel.DataContext = _viewModel;
                Dialog.Content = _hostPanel;
            }

            base.Show();
        }
    }
}
