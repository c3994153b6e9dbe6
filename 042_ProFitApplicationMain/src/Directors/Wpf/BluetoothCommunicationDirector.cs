/*
 * Shows the Bluetooth device dialog unless the fitting model has Scif enabled. In that case the
 * constructor shows an information message, worded for both ears or one ear according to the bound
 * state's supported side, marks the parent dialog as aborted and creates no view or view model.
 * Otherwise it sets the dialog title, takes the view model from a child container and binds a new
 * view to it. Show installs and activates the view only when the dialog is not already showing.
 * Hide deactivates the view model when one exists, and a close request from the view model
 * force-closes the dialog.
 */
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.BluetoothCommunication;
using ProFit.Application.MVC;
using ProFit.Application.Main.Dialogs;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class BluetoothCommunicationDirector : FittingDirector
    {
        private readonly BluetoothCommunicationView _view;
        private readonly BluetoothCommunicationViewModel _viewModel;

        public BluetoothCommunicationDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            if (Controller.FittingModel.IsScifEnabled)
            {
                SimpleCustomWpfMessageBox.Show(
                    CurrentViewManager.Instance.BoundFittingState.SupportedSide == FittingSide.Binaural ?
                        UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingBothEarsNotSupportedByDeviceText) :
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingOneEarNotSupportedByDeviceText),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FittingFeatureNotSupportedText),
                    MessageBoxButtons.Ok,
                    CustomMessageBoxIcon.Information);

                // An aborted dialog leaves _view and _viewModel null, which is why Hide checks for
                // null.
                parentDialog.Aborted = true;
            }
            else
            {
                parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GetBluetoothDevicesDialogTitle);
                // The using declaration disposes the container when the constructor ends, after
                // the view model has been taken from it.
                using var vmContext = Controller.CreateFittingChildContainer();
                _viewModel = vmContext.GetExportedValue<BluetoothCommunicationViewModel>();
                _view = new BluetoothCommunicationView()
                {
                    DataContext = _viewModel
                };

            }
        }

        public override void Show()
        {
            // This guard stops a second Show from subscribing the close handler twice.
            if (!IsShowing)
            {
                Dialog.Content = _view;
                _viewModel.IsActive = true;
                _viewModel.CloseRequested += ViewModel_CloseRequested;
            }
            base.Show();
        }

        public override void Hide()
        {
            if (_viewModel is not null)
            {
                _viewModel.IsActive = false;
                _viewModel.CloseRequested -= ViewModel_CloseRequested;
            }
            base.Hide();
        }

        private void ViewModel_CloseRequested(object sender, System.EventArgs e)
        {
            Dialog?.ForceClose();
        }

    }
}
