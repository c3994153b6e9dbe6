/*
 * Shows the AutoFit simulation settings dialog. Each Show builds a fresh view model from the
 * AutoFit manager's running side, the fitting instruments and the simulated result builders,
 * places it in a new view as the dialog content and subscribes to its close request. When that
 * request comes, the dialog is force-closed, the handler is removed and the content is cleared, so
 * the next Show starts from scratch.
 */
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingViews.AutoFit;
using ProFit.Application.Main.Dialogs;

namespace ProFit.Application.Main.Directors.Wpf
{
    internal class AutoFitSettingsDialogDirector : FittingDirector
    {
        private readonly AutoFitManager _autoFitManager;

        public AutoFitSettingsDialogDirector(WPFFittingDialog dialog) : base(dialog)
        {
            _autoFitManager = Controller.FittingModel.FittingDataManager.AutoFitManager;
        }

        public override void Show()
        {
            var viewModel = new AutoFitSimulatedSettingsViewModel(_autoFitManager.AutoFitImplementation.RunningOnSide, Controller.FittingModel.FittingInstruments, _autoFitManager.SimulatedResultBuildersForDialog);
            Dialog.Title = "AutoFit Simulation Settings";
            Dialog.Content = new AutoFitSimulatedSettingsView()
            {
                DataContext = viewModel
            };
            viewModel.CloseRequested += VMReference_CloseRequested;
            base.Show();
        }

        private void VMReference_CloseRequested(object sender, System.EventArgs e)
        {
            var viewModel = sender as AutoFitSimulatedSettingsViewModel;
            Dialog.ForceClose();
            viewModel.CloseRequested -= VMReference_CloseRequested;
            Dialog.Content = null;
        }
    }
}
