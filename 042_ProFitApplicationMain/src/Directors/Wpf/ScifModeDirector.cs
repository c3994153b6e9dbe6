/*
 * Hosts the SCIF screen inside a fitting dialog. If the patient is BLE-blocked, the constructor
 * shows a message and aborts the dialog. Otherwise it builds the view model from a child fitting
 * container and wraps it in a view. Show installs the view, activates the view model and
 * subscribes to its close request, which force-closes the dialog; Hide undoes the activation and
 * the subscription.
 */
using ProFit.Application.FittingViews.ScifMode;
using Shared.Framework.MVVM;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class ScifModeDirector : FittingDirector
    {
        private readonly ScifModeView _view;
        private readonly ScifModeViewModel _viewModel;

        public ScifModeDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            // On this early return _view and _viewModel stay null, which is why Hide checks
            // _viewModel before using it.
            if (Controller.Model.IsPatientBleBlocked)
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SCIF_Cannot_be_opened_while), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cannot_Open_SCIF), Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.None);
                parentDialog.Aborted = true;
                return;
            }
            parentDialog.Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.SCIF);

            using (var container = Controller.CreateFittingChildContainer())
            {
                _viewModel = container.GetExportedValue<ScifModeViewModel>();
                // With a single-sided CROS transmitter, the serial number is read from the
                // instrument on the opposite side; the null-conditional gives null when that slot
                // holds no instrument.
                if (State.CrosTransmitterSide.IsSingleSide())
                {
                    _viewModel.CrosTransmitterSerialNumber = State.FittingInstruments[State.CrosTransmitterSide.OtherSide()]?.OtherSideSerialNumber;
                }
                _view = new ScifModeView() { DataContext = _viewModel };
            }
        }


        /// <summary>
        /// The IsShowing guard keeps a repeated Show from subscribing CloseRequested a second time.
        /// </summary>
        public override void Show()
        {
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
            if (_viewModel != null)
            {
                _viewModel.IsActive = false;
                _viewModel.CloseRequested -= ViewModel_CloseRequested;
            }

            base.Hide();
        }

        private void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            Dialog?.ForceClose();
        }
    }
}
