/*
 * Hosts the acoustic options dialog and reports its outcome when it closes. Each Show that finds
 * the dialog not already showing puts the view in place and resolves a fresh view model from a new
 * child container. While the dialog is active, general receiver-ID change processing is switched
 * off and the instruments resync their receiver info. The close handler builds a navigation result
 * and force-closes the dialog. In a continuation fitting with invalidated components, it also
 * restarts communications. Hide clears the binding and unhooks the view model.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Windows;
using PRINOZO.Fitting.Services.ReceiverChange;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.MVC;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.RemoteProgramming;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AcousticOptionsDirector : FittingDirector
    {
        private AcousticOptionsView _mainPanel;
        private AcousticOptionsViewModel _viewModel;
        private readonly bool _isInitial;
        private readonly bool _startingSession;
        /// <summary>
        /// A new container is created on each activation; the close handler also resolves the
        /// communications service from it.
        /// </summary>
        private CompositionContainer _container;
        private readonly bool _wasTriggeredByRID;
        private readonly WPFFittingDialog _parentDialog;
        private readonly IBasicLog _logger;

        public AcousticOptionsDirector(WPFFittingDialog parentDialog, bool startingSession, bool isInitial, bool isReceiverChangeInProgress = false, bool wasTriggeredByRID = false)
            : base(parentDialog)
        {
            _parentDialog = parentDialog;
            parentDialog.Uid = "AcousticOptionsDialog";
            _isInitial = isInitial;
            _startingSession = startingSession;
            _logger = BasicLogManager.GetLogger<AcousticOptionsDirector>();
            _wasTriggeredByRID = wasTriggeredByRID;
            _mainPanel = new AcousticOptionsView();
        }

        public override void Show()
        {
            if (!IsShowing)
            {
                Dialog.Content = _mainPanel;
                ActivateViewModel();
            }
        }

        public override void Hide()
        {
            DeactivateViewModel();
            base.Hide();
        }

        private void ActivateViewModel()
        {
            _container = _Controller.CreateFittingChildContainer();
            _viewModel = _container.GetExportedValue<AcousticOptionsViewModel>();
            // These flags are set before activation so the panel view model knows whether this is
            // an initial fitting or a session start.
            _viewModel.AcousticOptionsPanelViewModel.IsInitial = _isInitial;
            _viewModel.AcousticOptionsPanelViewModel.StartingSession = _startingSession;
            _viewModel.CloseCommandExecuted += ViewModel_CloseCommandExecuted;
            _viewModel.IsActive = true;

            // The dialog title is taken from a string key chosen by the panel view model.
            _parentDialog.Title = UITranslator.GetString(_viewModel.AcousticOptionsPanelViewModel.TitleStringKey);

            // RID change is handled inside this dialog
            Controller.RIDChangeManager?.EnableRIDChangeProcessing(false);

            // Force sync with current RID receiver info if needed
            foreach (var instrument in State.FittingInstruments.ViewFrom(FeatureSupportedSide))
            {
                // Because && binds tighter than ||, the test means triggered-by-RID, or
                // initial/starting with a resistive-ID receiver. A RID-triggered open resyncs
                // every instrument, while a plain continuation open resyncs none.
                if(_wasTriggeredByRID || (_isInitial || _startingSession) && instrument.ReceiverChangeSideManager.HasResistiveIDReceiver)
                {
                    instrument.ReceiverChangeSideManager.ResistiveIDReceiverInfoChanged();
                }
            }

            _mainPanel.DataContext = _viewModel;
        }

        void ViewModel_CloseCommandExecuted(object sender, CloseCommandEventArgs args)
        {
            // A cancelled close maps to TaskCanceled, and any other close maps to Success.
            var navigationCompletionState = args.IsCanceled ?
                NavigationCompletionState.TaskCanceled :
                NavigationCompletionState.Success;

            // True if any receiver change result is Invalid, and false when the results are empty.
            var receiverChangeInvalidatedComponents = _viewModel.ReceiverChangeResults.Any(c => c == ComponentStateAfterReceiverChange.Invalid);

            // The result is assigned before ForceClose so it is already in place when the dialog
            // closes.
            Dialog.Result = new AcousticOptionsNavigationResult(navigationCompletionState, receiverChangeInvalidatedComponents);
            Dialog.ForceClose();

            // ProFit-15650: During continuation fitting, we should rerun communcations after leaving this dialog to ensure components are 
            // programmed/reprogrammed appropriately. This should be no-op when we are in initial fitting or when process was canceled.
            if(!_startingSession && !_isInitial && navigationCompletionState != NavigationCompletionState.TaskCanceled && receiverChangeInvalidatedComponents)
            {
                _logger.Info("Acoustic Options dialog closed with invalidated receiver results. Starting continuation fitting.");

                var communicationsView = ProFitController.Instance.CommunicationsController.CurrentView as CommunicationsView;
                var communicationsManager = _container.GetExportedValue<ICommunicationsServiceProvider>().CommunicationsManager;
                var startParameters = State.CreateStartFittingAidsForContinuationFitting();

                communicationsView.StartContinuationFitting(communicationsManager.FittingType, communicationsManager.FittingType, startParameters);
            }
        }

        private void DeactivateViewModel()
        {
            // The binding is cleared before the view model is deactivated, so the view does not
            // stay bound to an inactive view model.
            _mainPanel.DataContext = null;
            _viewModel.IsActive = false;
            // Detached here because ActivateViewModel attaches the handler to a new view model on
            // the next Show.
            _viewModel.CloseCommandExecuted -= ViewModel_CloseCommandExecuted;
        }

        public override void Dispose()
        {
            _container?.Dispose();

            base.Dispose();
        }
    }
}
