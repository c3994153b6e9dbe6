using ProFit.Application.FittingViews.FeedbackCanceller;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.Main.Dialogs;
using System;
using System.Windows;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Director class for the FBC Simulated selector dialog.
    /// </summary>
    internal class FbcSimulatedDataSelectorDialogDirector : FittingDirector
    {
        private readonly FeedbackCancellerInitializationManager _fbcInitializationManager;

        /// <summary>
        /// Initializes a new instance of the FbcSimulatedDataSelectorDialogDirector class.
        /// </summary>
        /// <param name="dialog">The dialog that hosts the view.</param>
        public FbcSimulatedDataSelectorDialogDirector(WPFFittingDialog dialog) : base(dialog)
        {
            // The manager is read once at construction, so later changes to the fitting data
            // manager are not picked up by this director.
            _fbcInitializationManager = Controller.FittingModel.FittingDataManager.FBCInitializationManager;
        }

        /// <summary>
        /// Show the TalnoMex Simulation Settings dialog.
        /// </summary>
        public override void Show()
        {
            // A new view model and view are built on every Show, from the targeting side and the
            // simulated settings current at that moment.
            SimulatedFbcSettingsViewModel fbcSimSettingsVM = new SimulatedFbcSettingsViewModel(_fbcInitializationManager.TargetingSide, Controller.FittingModel.FittingInstruments, _fbcInitializationManager.SimulatedFbcSettings);
            
            Dialog.Title = "TalnoMex Simulation Settings";

            Dialog.Content = new FbcSimulatedSettingsView() { DataContext = fbcSimSettingsVM };
            fbcSimSettingsVM.CloseRequested += VMReference_CloseRequested;
            base.Show();

        }

        /// <summary>
        /// Close requested event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VMReference_CloseRequested(object sender, EventArgs e)
        {
            SimulatedFbcSettingsViewModel senderViewModel = sender as SimulatedFbcSettingsViewModel;
            Dialog.ForceClose();
            // Unsubscribing from the sender, not a stored reference, releases exactly the view
            // model that asked to close.
            senderViewModel.CloseRequested -= VMReference_CloseRequested;
            // Clearing the content drops the view so the next Show starts from a fresh view and
            // view model.
            Dialog.Content = null;
        }
    }
}
