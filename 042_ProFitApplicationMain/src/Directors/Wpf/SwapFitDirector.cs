using Microsoft.Win32;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.SwapFit;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace ProFit.Application.Main.Directors.Wpf
{
    /// <summary>
    /// Hosts the swap-fit wizard. Closing either exits the session or starts a continuation
    /// fitting.
    /// </summary>
    public class SwapFitDirector : FittingDirector
    {
        private readonly CompositionContainer _container;

        protected SwapFitViewModel SwapFitViewModel { get; }
        private SwapFitPanel HostPanel { get; }

        public SwapFitDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            HostPanel = new SwapFitPanel
            {
                Width = 700,
                Height = double.NaN,
            };
            parentDialog.Uid = "SwapFitDialog";

            // This container is kept for the life of the director and disposed in Dispose, unlike
            // the short-lived containers used by other screens.
            _container = parentDialog.Controller.CreateFittingChildContainer();

            // The swap-fit command manager is exported as the feature command executor before the
            // view model is resolved, so the view model can import it.
            AttributedModelServices.ComposeExportedValue<IFeatureCommandExecutor>(_container, Controller.Model.FittingDataManager.SwapFitManager.SwapFitCommandManager);

            SwapFitViewModel = _container.GetExportedValue<SwapFitViewModel>();

            //Bind dialog title
            var binding = new Binding(nameof(SwapFitViewModel.Title))
            {
                Source = SwapFitViewModel
            };

            // The dialog title follows the view model's Title through a binding rather than being
            // set once.
            BindingOperations.SetBinding(parentDialog, Window.TitleProperty, binding);
        }

        public override void Show()
        {
            // The guard stops a second Show from subscribing CloseRequested twice and repeating
            // the receiver checks.
            if (!IsShowing)
            {
                Dialog.Content = HostPanel;

                SwapFitViewModel.IsActive = true;

                //Disable the RID Change processing as we want to only use the Swap Fit library
                Controller.RIDChangeManager?.EnableRIDChangeProcessing(false);

                // When user presses Cancel button during SwapFitWizard, communication library doesn't send information about receiver type detected.
                // So we re-evaluate receiver type.
                foreach (IFittingInstrument instrument in State.FittingInstruments.ViewFrom(FeatureSupportedSide))
                {
                    // Only RIC instruments with a resistive-ID receiver are re-evaluated.
                    if (instrument.ReceiverChangeSideManager.IsARic && instrument.ReceiverChangeSideManager.HasResistiveIDReceiver)
                    {
                        instrument.ReceiverChangeSideManager.ResistiveIDReceiverInfoChanged();
                    }
                }

                HostPanel.DataContext = SwapFitViewModel;
                SwapFitViewModel.CloseCommandExecuted += SwapFitViewModelCloseCommandExecuted;
            }

            base.Show();
        }

        public override void Dispose()
        {
            _container?.Dispose();               //CompositionContainer must be disposed to call Release methods on all parts that haven't been disposed
            base.Dispose();
        }

        public override void Hide()
        {
            // RID change processing is not re-enabled here, so it stays disabled after the screen
            // is hidden.
            HostPanel.DataContext = null;
            SwapFitViewModel.IsActive = false;

            SwapFitViewModel.CloseCommandExecuted -= SwapFitViewModelCloseCommandExecuted;

            base.Hide();
        }

        private void SwapFitViewModelCloseCommandExecuted(object sender, CloseCommandEventArgs e)
        {
            // The cap-switch conflict counts as accepted only when the wizard was not cancelled.
            if (Controller.EnvironmentChangeObserver.IsCheckEnvironmentChangeInProgress)
            {
                Controller.EnvironmentChangeObserver.WasLastCapSwitchConflictAccepted = !e.IsCanceled;
            }

            if (Dialog != null)
            {
                // The dialog is closed before the session exit or the continuation fitting begins.
                Dialog.ForceClose();
            }

            if (e.IsCanceled)
            {
                // There is no way for the Swap Fit close reason to be anything other than user cancelled since the other steps or 
                // parts of 'the journey' are skipped entirely (due to bypassing SC etc.) - so we can rely on this being the case
                // If this changes in future, then this would be a good place to check the close reason

                AppController.Instance.BeginInvoke.BeginInvoke(new Action(() =>
                {
                    AppController.Instance.ForceExitSessionWithoutPrompts(null);
                }));
            }
            else
            {
                StartNewFitting(); // all this does is use the adjustments/prefs from the new fitting to initiate a brand new continuation fitting
            }
        }

        private void StartNewFitting()
        {
            // This throws if the current communications view is not a CommunicationsView, because
            // the cast yields null.
            var communicationsUI = ProFitController.Instance.CommunicationsController.CurrentView as CommunicationsView;
            var startFitAidReadOnlyPair = Controller.Model.CreateStartFittingAidsForContinuationFitting();
            communicationsUI.StartContinuationFitting(FittingType.PaperLess, FittingType.Interpretation, startFitAidReadOnlyPair);
        }
    }
}
