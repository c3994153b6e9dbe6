/*
 * Runs the real-ear measurement wizard in a dialog. The constructor builds a child container and a
 * fitting graph view model for each supported side, and links the two graphs when both sides
 * exist. Show opens a binaural event transaction with undo recording suppressed, sets a temporary
 * target-level preference and subscribes to side and wizard changes. Hide reverses these steps.
 * Depending on the wizard result, it either marks the transaction as cancelled or caches per-side
 * thresholds and UCL and attaches session notes. Fine-tuning tables come from the side containers,
 * or from per-side containers when binaural circuits are incompatible.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Text;
using System.Windows;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.AutoRealEar;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.MVC;
using ProFit.Application.Main.Dialogs;
using ProFit.Controls.General.WPF;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.Main.Directors.Wpf
{
    public class AutoRealEarDirector : FittingDirector, ICurrentGraphTypeProvider
    {
        private readonly AutoRealEarView _view;

        private readonly AutoRealEarViewModel _viewModel;
        private readonly FittingGraphViewModel _rightFittingGraphViewModel;
        private readonly FittingGraphViewModel _leftFittingGraphViewModel;
        /// <summary>
        /// Indexed by Side; the slot for a side that is not supported is never filled.
        /// </summary>
        private readonly Pair<CompositionContainer> _containersPerSide = new Pair<CompositionContainer>();
        /// <summary>
        /// Filled per side, on first need, by RefreshFineTuningTablesViewModelIfNecessary, and only
        /// when binaural circuits are incompatible.
        /// </summary>
        private readonly Pair<CompositionContainer> _binauralCircuitsIncompatibleContainersPerSide = new Pair<CompositionContainer>();
        private readonly Pair<AutoRealEarFineTuningTablesViewModel> _autoRealEarFineTuningTablesViewModels = new Pair<AutoRealEarFineTuningTablesViewModel>();
        /// <summary>
        /// One id per director instance. It is used both as the cache key for the measurement data
        /// and as the undo synchronization id of the session notes, which ties the two together.
        /// </summary>
        private readonly Guid _remGuid = Guid.NewGuid();
        private readonly TargetTabUserPreferencesFacade _targetTabUserPreferencesFacade = new TargetTabUserPreferencesFacade();

        private IEventTransactionContext _transactionContext;
        private IDisposable _transactionDisposable;
        private IDisposable _undoTransactionIgnoreScope;
        /// <summary>
        /// Records whether Show replaced -1 in the preference, so that Hide writes -1 back only in
        /// that case.
        /// </summary>
        private bool _initialTargetLevelMediumIsNone;

        public AutoRealEarDirector(WPFFittingDialog parentDialog) : base(parentDialog)
        {
            DataContextServiceProvider dataContextServiceProvider = new DataContextServiceProvider(State);
            _viewModel = new AutoRealEarViewModel(dataContextServiceProvider, BeginInvoke);
            // Both side blocks do the same work. Side and FittingSide are exported into the side's
            // container so that its graph view model is composed for that side. The graph asks
            // this director for its graph type, hides the auto complete curves, and the
            // container's context menu is disallowed.
            if (State.SupportedSide.IsSideIncluded(FittingSide.Right))
            {
                _containersPerSide[Side.Right] = Controller.CreateFittingChildContainer();
                AttributedModelServices.ComposeExportedValue(_containersPerSide[Side.Right], Side.Right);
                AttributedModelServices.ComposeExportedValue(_containersPerSide[Side.Right], FittingSide.Right);
                _rightFittingGraphViewModel = _containersPerSide[Side.Right].GetExportedValue<FittingGraphViewModel>();
                _rightFittingGraphViewModel.CurrentGraphTypeProvider = this;
                _rightFittingGraphViewModel.ForceHideAutoAccCompleteCurves = true;
                _containersPerSide[Side.Right].GetExportedValue<ContextMenuViewModel>().IsAllowed = false;
                _viewModel.FittingGraphViewModels[Side.Right] = _rightFittingGraphViewModel;
            }

            if (State.SupportedSide.IsSideIncluded(FittingSide.Left))
            {
                _containersPerSide[Side.Left] = Controller.CreateFittingChildContainer();
                AttributedModelServices.ComposeExportedValue(_containersPerSide[Side.Left], Side.Left);
                AttributedModelServices.ComposeExportedValue(_containersPerSide[Side.Left], FittingSide.Left);
                _leftFittingGraphViewModel = _containersPerSide[Side.Left].GetExportedValue<FittingGraphViewModel>();
                _leftFittingGraphViewModel.CurrentGraphTypeProvider = this;
                _leftFittingGraphViewModel.ForceHideAutoAccCompleteCurves = true;
                _containersPerSide[Side.Left].GetExportedValue<ContextMenuViewModel>().IsAllowed = false;
                _viewModel.FittingGraphViewModels[Side.Left] = _leftFittingGraphViewModel;
            }

            // Cross-links the graphs only when both sides exist; in a one-sided fitting
            // OtherGraphViewModel stays unset.
            if (_rightFittingGraphViewModel is not null && _leftFittingGraphViewModel is not null)
            {
                _rightFittingGraphViewModel.OtherGraphViewModel = _leftFittingGraphViewModel;
                _leftFittingGraphViewModel.OtherGraphViewModel = _rightFittingGraphViewModel;
            }

            // Set once the graph view models are in: the graphs bind them and Pair raises no change.
            _view = new AutoRealEarView()
            {
                Width = 1100,
                Height = 638,
                DataContext = _viewModel,
            };
        }

        /// <summary>
        /// Always returns REM, so graphs that use this provider show the REM graph type whatever
        /// else changes.
        /// </summary>
        public FittingGraphType GetCurrentlyDisplayedGraphType()
        {
            return FittingGraphType.REM;
        }

        public override void Show()
        {
            // A repeated Show while already showing does nothing, so no second transaction is
            // opened and no handler is subscribed twice.
            if (IsShowing)
                return;

            // When the preference holds -1, it is set to 65 and committed at once; Hide restores
            // -1 afterwards.
            _initialTargetLevelMediumIsNone = _targetTabUserPreferencesFacade.TargetLevelMedium == -1;
            if (_initialTargetLevelMediumIsNone)
            {
                _targetTabUserPreferencesFacade.TargetLevelMedium = 65;
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
            }

            // The transaction and the undo-ignore scope stay open until Hide disposes them, so
            // every change made during the wizard falls under one binaural transaction.
            _transactionContext = new EventTransactionContext(TransactionType.AutoLooping);
            _transactionDisposable = AppController.Instance.SessionController.FittingController.Model.FittingDataManager.CreateBinauralEventTransaction(_transactionContext);
            _undoTransactionIgnoreScope = GlobalFittingData.Instance.UndoMgr.AcquireIgnoreTransactionsScope();
            State.SideChanged += State_SideChanged;
            _viewModel.CloseRequested += ViewModel_CloseRequested;
            _viewModel.StateChanged += ViewModel_StateChanged;
            // Called directly once so the title shows the current step before any change event is
            // raised.
            ViewModel_StateChanged(null, null);
            Dialog.Content = _view;
            // Selects the fine-tuning tables for the current side before the view model becomes
            // active.
            RefreshFineTuningTablesViewModelIfNecessary();
            _viewModel.IsActive = true;
            _Controller.GraphDisplayModeMediator.SetDefaultDisplayMode(new GraphDisplayModeChange(null, GraphDisplayType.FrequencyOutput, false, CouplerMode.Normal, null, null));
            base.Show();
        }

        public override void Hide()
        {
            if (!IsShowing)
                return;

            // Only the per-side tables used for incompatible circuits are deactivated here.
            if (State.BinauralCircuitsIncompatible && _viewModel.CurrentFineTuningTablesViewModel is not null)
            {
                _viewModel.CurrentFineTuningTablesViewModel.IsActive = false;
            }

            State.SideChanged -= State_SideChanged;
            _viewModel.CloseRequested -= ViewModel_CloseRequested;
            _viewModel.StateChanged -= ViewModel_StateChanged;

            // A tracking failure is logged and swallowed so that it cannot prevent the transaction
            // from being closed further down.
            try
            {
                TrackData.TrackRealEarMeasurementWizardData(_viewModel.RealEarMeasurementWizardData);
            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(GetType()).Error("Failed to track REM wizard data.", e);
            }

            // Cancelled only sets the undo operation. Completed caches per-side data and attaches
            // session notes. Any other result is logged, and the transaction closes without
            // either.
            switch (_viewModel.Result)
            {
                case RealEarMeasurementWizardResult.Cancelled:
                    _transactionContext.UndoOperation = UndoOperation.Cancel;
                    break;
                case RealEarMeasurementWizardResult.Completed:
                    var side = _viewModel.REMTargetMatchSide;
                    // For each single side of the match side, the graph view model is found
                    // through the named FittingGraph in the visual tree; side Right, for example,
                    // finds RightFittingGraph. The threshold is cached only when its curve is
                    // visible, and the UCL only when its markers are visible. The UCL type is
                    // Predicted first, then DSLIOv5, and otherwise NL2.
                    foreach (Side singleSide in side.GetSingleDormerex2SideIterator())
                    {
                        FittingGraphViewModel fittingGraphViewModel = (_view.FindVisualDescendant(x => x is FittingGraph f && f.Name == $"{singleSide}FittingGraph") as FittingGraph).DataContext as FittingGraphViewModel;
                        State.FittingInstruments[singleSide].AutoRealEarMeasurementDataManager.CacheAutoRealEarMeasurementData(
                            _remGuid,
                            fittingGraphViewModel.AudiogramCurves.IsThresholdCurveVisible ? new CurveSetModel<int, double>(fittingGraphViewModel.AudiogramCurves.ThresholdCurve) : null,
                            fittingGraphViewModel.AudiogramCurves.AreUCLMarkersVisible ? new UncomfortableLevelModel(new CurveSetModel<int, double>(fittingGraphViewModel.AudiogramCurves.UCLCurve), fittingGraphViewModel.AudiogramCurves.IsUCLCurvePredicted ? UncomfortableLevelType.Predicted : fittingGraphViewModel.AudiogramCurves.IsDsliov5 ? UncomfortableLevelType.DSLIOv5 : UncomfortableLevelType.NL2) : null);
                    }

                    // The kind of session-note adjustment depends on whether the wizard continued
                    // with existing data. The shared id links the note to the cached measurement
                    // data.
                    _transactionContext.SessionNotesAdjustmentContext = new SessionNotesAdjustmentContext(SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(_viewModel.ContinueWithExistingData ? SessionNotesAdjustment.REM_ContinueWithPriorResults : SessionNotesAdjustment.REM_FromUnaidedRealEarWizard), _viewModel.REMTargetMatchSide)
                    {
                        UndoSynchronizationId = _remGuid
                    };
                    _transactionContext.UndoText = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealEarMeasurementWizardDescription);
                    break;
                default:
                    BasicLogManager.GetLogger(GetType()).Error($"Unexpected {nameof(RealEarMeasurementWizardResult)}: {_viewModel.Result}.");
                    break;
            }

            _viewModel.IsActive = false;
            // The undo-ignore scope is released before the transaction is disposed, and each field
            // is cleared after it is released.
            _undoTransactionIgnoreScope?.Dispose();
            _undoTransactionIgnoreScope = null;
            _transactionDisposable?.Dispose();
            _transactionDisposable = null;
            _transactionContext = null;

            if (_initialTargetLevelMediumIsNone)
            {
                _targetTabUserPreferencesFacade.TargetLevelMedium = -1;
                UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);
            }

            // Releases the side containers from the constructor and the per-side containers
            // created for incompatible circuits when the wizard closes.
            foreach (var containerPerSide in _containersPerSide)
                containerPerSide.Dispose();

            foreach (var containerPerSide in _binauralCircuitsIncompatibleContainersPerSide)
                containerPerSide.Dispose();

            base.Hide();
        }

        private void State_SideChanged(object sender, EventArgs e)
        {
            RefreshFineTuningTablesViewModelIfNecessary();
        }

        private void RefreshFineTuningTablesViewModelIfNecessary()
        {
            // With incompatible binaural circuits, the tables are per side. The previous tables
            // are deactivated, Binaural gets none, and a single side gets its own container and
            // tables view model, each created once, reused and then activated. Otherwise one
            // tables view model is taken once from the container of SupportedSide forced to one
            // side, and it is kept.
            if (State.BinauralCircuitsIncompatible)
            {
                if (_viewModel.CurrentFineTuningTablesViewModel is not null)
                    _viewModel.CurrentFineTuningTablesViewModel.IsActive = false;
                if (State.CurrentSide == FittingSide.Binaural)
                {
                    _viewModel.CurrentFineTuningTablesViewModel = null;
                    return;
                }
                _binauralCircuitsIncompatibleContainersPerSide[State.CurrentSide] ??= Controller.CreateFittingChildContainer(new DataContextServiceProvider(State));
                _autoRealEarFineTuningTablesViewModels[State.CurrentSide] ??= _binauralCircuitsIncompatibleContainersPerSide[State.CurrentSide].GetExportedValue<AutoRealEarFineTuningTablesViewModel>();
                _autoRealEarFineTuningTablesViewModels[State.CurrentSide].IsActive = true;
                _viewModel.CurrentFineTuningTablesViewModel = _autoRealEarFineTuningTablesViewModels[State.CurrentSide];
            }
            else
            {
                _viewModel.CurrentFineTuningTablesViewModel ??= _containersPerSide[State.SupportedSide.ForceMonaural()].GetExportedValue<AutoRealEarFineTuningTablesViewModel>();
            }
        }

        public override bool IsFeatureAvailable(FittingFeatures feature)
        {
            // The base must allow a feature first; the listed features are then refused, so this
            // method can only narrow what the base allows.
            if (base.IsFeatureAvailable(feature))
            {
                switch (feature)
                {
                    case FittingFeatures.RemoteFitting:
                    case FittingFeatures.CalculationWindow:
                    case FittingFeatures.FittingSide:
                    case FittingFeatures.MiclabInstrument:
                    case FittingFeatures.AccInstrument:
                    case FittingFeatures.HearingAidLoading:
                        return false;
                    default:
                        return true;
                }
            }
            return false;
        }

        private void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            Dialog?.ForceClose();
        }

        private void ViewModel_StateChanged(object sender, EventArgs e)
        {
            // Maps the wizard's state name to translated step text, and any unknown name throws.
            // For example, FinishStep gives the title "wizard description - finish text".
            string stepTranslationText = _viewModel.State switch
            {
                "ReviewStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ReviewResults),
                "SetupStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Setup),
                "CalibrationStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Calibration),
                "UnaidedStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.HearingLevels),
                "AidedStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Aided),
                "ManualAdjustStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.ManualAdjust),
                "FinishStep" => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FinishStepText),
                _ => throw new ArgumentOutOfRangeException($"Invalid state for {nameof(AutoRealEarViewModel)}: {_viewModel.State}"),
            };

            var dialogTitle = new StringBuilder(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.RealEarMeasurementWizardDescription));
            dialogTitle.Append(" - ");
            dialogTitle.Append(stepTranslationText);

            Dialog.Title = dialogTitle.ToString();
        }
    }
}
