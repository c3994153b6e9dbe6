/*
 * Drives a multi-step swap-fit wizard. The constructor has the step builder create the step view
 * models and shared wizard data, then exposes the steps through a CollectionViewSource whose
 * current item is the active step. The Next and Back commands move that view and the separate
 * steps list together, change which sides the instruments panel shows, and re-evaluate which
 * commands can run. A PropertyObserver on the current step raises CanExecuteChanged whenever the
 * step's CanGoForward, CanGoBack or CanBeCanceled changes, and it is reattached each time the step
 * changes. Activation opens an undo transaction. Running past the last step commits it, and
 * cancelling rolls it back; in both cases source and destination instrument details are sent to
 * data tracking before CloseCommandExecuted is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Services;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FeatureCommandParameters;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.General.WPF;
using ProFit.RemoteProgramming;
using ProFit.Framework.Undo;

namespace ProFit.Application.FittingViews.SwapFit
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SwapFitViewModel : BinauralFittingViewModel
    {

        /// <summary>
        /// Created lazily by the command properties. _nextCommand is created during construction,
        /// because NextCommand is read when it is passed to the step builder.
        /// </summary>
        private DelegateCommand _cancelCommand;

        private DelegateCommand _nextCommand;

        private DelegateCommand _backCommand;

        /// <summary>
        /// The position of this source's View is the wizard position, so CurrentItem is whatever
        /// step the view currently points at.
        /// </summary>
        private readonly CollectionViewSource _viewSource = new CollectionViewSource();

        /// <summary>
        /// Label for the Next button. Null or empty means the NextText getter falls back to the
        /// begin text.
        /// </summary>
        private string _nextText;

        private readonly ObservableCollection<ISwapFitWizardViewModel> _wizardViewModels;

        /// <summary>
        /// Bound to a single step at a time; WireChangeHandlers replaces it whenever the current
        /// step changes.
        /// </summary>
        private PropertyObserver<ISwapFitWizardViewModel> _propertyObserver;

        private readonly SwapFitWizardData _wizardData;

        /// <summary>
        /// Filled with instrument details at construction, marked when Begin is clicked, and sent
        /// by FireCloseCommandExecuted when the wizard closes.
        /// </summary>
        private SwapFitData _dataTrackingSwapFitData;

        private readonly ICommunicationsServiceProvider _communicationsServiceProvider;

        /// <summary>
        /// True while an undo transaction opened here is pending. It stops repeated activations
        /// from beginning a second transaction and stops a rollback when none was begun.
        /// </summary>
        private bool _dataSerialized;

        [ImportingConstructor]
        public SwapFitViewModel(ISwapFitWizardStepBuilder stepBuilder, ProgressViewModel progressViewModel,
            ICommunicationsServiceProvider communicationsServiceProvider, IFittingViewModelContext context)
            : base(context)
        {
            ProgressViewModel = progressViewModel;
            // Reading NextCommand here creates the command, so the steps receive the same instance
            // this view model re-evaluates. BuildSteps must run before WizardData and WizardSteps
            // are read.
            stepBuilder.BuildSteps(ProgressViewModel.UpdateProgress, NextCommand);
            _wizardData = stepBuilder.WizardData;
            // Depends on _wizardData, so it has to follow the assignment above.
            InitializeDataTracking();
            _communicationsServiceProvider = communicationsServiceProvider;
            InstrumentsViewModel = new SwapFitInstrumentsViewModel(_wizardData, context);
            _wizardViewModels = stepBuilder.WizardSteps;
            StepsViewModel = stepBuilder.StepsViewModel;

            // Assigning Source creates the view. A WPF collection view over a non-empty list
            // starts with its first item current, so the first built step becomes CurrentItem.
            _viewSource.Source = _wizardViewModels;

            // Attaches the observer to the first step so its command states update from the start.
            WireChangeHandlers();
        }

        public SwapFitInstrumentsViewModel InstrumentsViewModel { get; }

        public ISwapFitStepsViewModel StepsViewModel { get; }

        public ProgressViewModel ProgressViewModel { get; }

        public bool ShowProgressBar => CurrentItem?.ShowSwapFitProgress ?? false;

        public string Title
        {
            get
            {
                if (CurrentItem != null)
                {
                    return CurrentItem.Title;
                }
                return string.Empty;
            }
        }

        public ICollectionView WizardSteps => _viewSource.View;

        /// <summary>
        /// Null when the collection is empty or the view has moved past the last step.
        /// </summary>
        public ISwapFitWizardViewModel CurrentItem => WizardSteps.CurrentItem as ISwapFitWizardViewModel;

        public string NextText
        {
            get
            {
                // The begin text is filled in on read. Setting the property to null or empty later
                // makes it show the begin text again.
                if (string.IsNullOrEmpty(_nextText))
                {
                    _nextText = UITranslator.GetString(ProFitStringKeys.SwapFit_WizardBegin);
                }
                return _nextText;
            }
            set
            {
                SetProperty(ref _nextText, value, nameof(NextText));
            }
        }

        /// <summary>
        /// Disabled when there is no current step; otherwise it follows the step's CanGoForward.
        /// </summary>
        public DelegateCommand NextCommand =>
            _nextCommand ??
            (_nextCommand = new DelegateCommand(_=> GoToNextContent(), _ => CurrentItem?.CanGoForward ?? false));

        public DelegateCommand BackCommand =>
            _backCommand ??
            (_backCommand = new DelegateCommand(_=>GoToPreviousContent(), _ => CurrentItem?.CanGoBack ?? false));

        /// <summary>
        /// Cancelling closes the wizard with isCanceled true, which rolls the undo transaction
        /// back.
        /// </summary>
        public DelegateCommand CancelCommand =>
            _cancelCommand ??
            (_cancelCommand = new DelegateCommand(obj => FireCloseCommandExecuted(true), CanCancel));

        public event EventHandler<CloseCommandEventArgs> CloseCommandExecuted;

        protected override void SetActive()
        {
            // Only the first activation opens a transaction; _dataSerialized blocks any further
            // begins until a rollback clears it.
            UndoTransactionBegin();

            foreach (var wizardViewModel in _wizardViewModels.OfType<SelectOptionsViewModel>())
            {
                // RIC acoustic panels report incomplete-state changes outside the observed step
                // properties, so Next is refreshed from this event as well.
                if (wizardViewModel.DeviceAcousticOptionsPanel is SwapFitRICAcousticOptionsPanelViewModel ricAcousticOptionsViewModel)
                {
                    ricAcousticOptionsViewModel.IncompleteStateChanged += RicAcousticOptionsPanelViewModelOnIncompleteStateChanged;
                }
            }

            if (CurrentItem != null)
            {
                // SetInactive removes the observer's handlers, so they are registered again on
                // reactivation.
                WireChangeHandlers();
            }

            base.SetActive();
        }

        private void RicAcousticOptionsPanelViewModelOnIncompleteStateChanged(object sender, EventArgs e)
        {
            NextCommand.FireCanExecuteChanged();
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            // Mirrors SetActive, so an inactive view model stops re-evaluating commands in
            // response to step or panel changes.
            UnwireChangeHandlers();

            foreach (var wizardViewModel in _wizardViewModels.OfType<SelectOptionsViewModel>())
            {
                if (wizardViewModel.DeviceAcousticOptionsPanel is SwapFitRICAcousticOptionsPanelViewModel ricAcousticOptionsViewModel)
                {
                    ricAcousticOptionsViewModel.IncompleteStateChanged -= RicAcousticOptionsPanelViewModelOnIncompleteStateChanged;
                }
            }
        }

        private void InitializeDataTracking()
        {
            // When there is no wizard data, the tracking payload stays null.
            if (_wizardData != null)
            {
                _dataTrackingSwapFitData = new SwapFitData
                {
                    Side = (int)_wizardData.SwapFitSide
                };

                foreach (var side in _wizardData.SwapFitSide.GetSingleDormerex2SideIterator())
                {
                    // Source details come from the saved session's hearing aid, and destination
                    // details come from the instrument now fitted on the same side.
                    var sourceController = _wizardData.SavedSessionData[side].MarketedHearingAidController;
                    var sourceHearingAid = sourceController.HearingAidController.VirtualHearingAid;
                    var sourceInstrument = new SwapFitData.SwapFitDataInstrument
                    {
                        ProductFamily = sourceHearingAid.HearingAidConfiguration.ProductProfile,
                        Matrix = sourceHearingAid.HearingAidConfiguration.Matrix.ToString(),
                        Style = (int)sourceHearingAid.HearingAidConfiguration.Style,
                        DesignGroup = sourceHearingAid.HearingAidConfiguration.LegacyDesignGroupId,
                        CircuitConfiguration = sourceHearingAid.HearingAidConfiguration.CircuitConfiguration,
                        FirmwareConfigVersion = sourceHearingAid.FirmwareConfigurationVersion.String
                    };

                    var destinationConfiguration = Instruments[side].VirtualHearingAid.HearingAidConfiguration;
                    var destinationInstrument = new SwapFitData.SwapFitDataInstrument
                    {
                        ProductFamily = destinationConfiguration.ProductProfile,
                        Matrix = destinationConfiguration.Matrix.ToString(),
                        Style = (int)destinationConfiguration.Style,
                        DesignGroup = destinationConfiguration.LegacyDesignGroupId,
                        CircuitConfiguration = destinationConfiguration.CircuitConfiguration,
                        FirmwareConfigVersion = Instruments[side].VirtualHearingAid.FirmwareConfigurationVersion.String
                    };

                    _dataTrackingSwapFitData.Source[side] = sourceInstrument;
                    _dataTrackingSwapFitData.Dest[side] = destinationInstrument;
                }
            }
        }

        private bool CanCancel(object param)
        {
            // Cancel is allowed when the step permits it, or when at least one swap side is not
            // connected and in fitting. For example, with both sides swapped and the right side
            // disconnected, All returns false, so Cancel is enabled even if the step forbids it.
            return CurrentItem != null &&
                   (CurrentItem.CanBeCanceled ||
                    !_wizardData.SwapFitSide.GetSingleDormerex2SideIterator()
                       .All(s => _communicationsServiceProvider.GetSideInterface<ISideConnectionStatusServices>(s).IsInstrumentConnectedAndInFitting));
        }

        private void FireCloseCommandExecuted(bool isCanceled)
        {

            // Cancel rolls back every change made since activation; normal completion commits
            // those changes as a single undo transaction.
            if (isCanceled)
            {
                UndoTransactionRollBack();
            }
            else
            {
                UndoTransactionEnd();
            }

            // Data tracking and the close notification happen only when a handler is attached to
            // CloseCommandExecuted.
            if (CloseCommandExecuted != null)
            {
                TrackData.TrackSwapFit(_dataTrackingSwapFitData);
                var side = new SideHelper(FittingSide.None);

                if (RightFI.VirtualHearingAid != null)
                {
                    side.Add(FittingSide.Right);
                }

                if (LeftFI.VirtualHearingAid != null)
                {
                    side.Add(FittingSide.Left);
                }

                CloseCommandExecuted(this, new CloseCommandEventArgs(isCanceled));
            }
        }

        private void GoToPreviousContent()
        {
            if (CurrentItem != null)
            {
                // The observer is still bound to the step being left, so its handlers are removed
                // before the view moves. SetupNewCurrentItem rebinds the observer afterwards.
                UnwireChangeHandlers();
            }

            // The wizard view and the steps list are moved together so the highlighted step label
            // matches the shown content.
            WizardSteps.MoveCurrentToPrevious();
            StepsViewModel.MoveCurrentStepToPrevious();
            UpdateInstrumentsViewModel();
            SetupNewCurrentItem();
        }

        private void GoToNextContent()
        {
            // A step waiting for a go-forward notification stays current and advances itself
            // through GoForward. Title is raised again because the step's title can differ
            // afterwards.
            if (CurrentItem != null && CurrentItem.IsWaitingForGoForwardNotification)
            {
                _dataTrackingSwapFitData.BeginClicked = true;
                CurrentItem.GoForward();
                RaisePropertyChanged("Title");
            }
            else
            {
                if (CurrentItem != null)
                {
                    UnwireChangeHandlers();
                }
                WizardSteps.MoveCurrentToNext();
                StepsViewModel.MoveCurrentStepToNext();
                UpdateInstrumentsViewModel();

                // Moving past the last step completes the wizard with a commit. The early return
                // skips SetupNewCurrentItem, which would read ForwardText from a null CurrentItem.
                if (WizardSteps.IsCurrentAfterLast)
                {
                    BasicLogManager.GetLogger(GetType()).Info("Ending Swap Fit".MakeSummaryString());
                    FireCloseCommandExecuted(false);
                    return;
                }

                SetupNewCurrentItem();
            }
        }

        private void UpdateInstrumentsViewModel()
        {
            // A step for a single side narrows the panel to that side. For example, with both
            // sides being swapped and a step for Right, only Right is shown; a step with the
            // wizard's own side, or no step at all, shows every side.
            if (CurrentItem != null && CurrentItem.SwapFitSide != _wizardData.SwapFitSide)
            {
                InstrumentsViewModel.ShowOnlySide(CurrentItem.SwapFitSide);
            }
            else
            {
                InstrumentsViewModel.ShowAllSides();
            }
        }

        private void SetupNewCurrentItem()
        {
            // The new step has different permissions, so every command re-queries CanExecute
            // before bindings read the new step's properties.
            _cancelCommand.FireCanExecuteChanged();
            _nextCommand.FireCanExecuteChanged();
            _backCommand.FireCanExecuteChanged();
            RaisePropertyChanged("CurrentItem");
            RaisePropertyChanged("Title");
            // Each step provides its own Next label, such as the text shown on its final step.
            NextText = CurrentItem.ForwardText;
            RaisePropertyChanged("ShowProgressBar");
            WireChangeHandlers();
        }

        private void WireChangeHandlers()
        {
            // Removes the old step's registrations first so the previous step no longer drives
            // these commands.
            if (_propertyObserver != null)
            {
                UnwireChangeHandlers();
            }
            _propertyObserver = new PropertyObserver<ISwapFitWizardViewModel>(CurrentItem);
            _propertyObserver.RegisterHandler(wizardStep => wizardStep.CanGoForward, update => _nextCommand.FireCanExecuteChanged());
            _propertyObserver.RegisterHandler(wizardStep => wizardStep.CanGoBack, update => _backCommand.FireCanExecuteChanged());
            _propertyObserver.RegisterHandler(wizardStep => wizardStep.CanBeCanceled, update => _cancelCommand.FireCanExecuteChanged());
        }

        private void UnwireChangeHandlers()
        {
            _propertyObserver.UnregisterHandler(wizardStep => wizardStep.CanGoForward);
            _propertyObserver.UnregisterHandler(wizardStep => wizardStep.CanGoBack);
            _propertyObserver.UnregisterHandler(wizardStep => wizardStep.CanBeCanceled);
        }

        private void UndoTransactionBegin()
        {
            if (_dataSerialized)
            {
                return;
            }

            _dataSerialized = true;

            GlobalFittingData.Instance.UndoMgr.UndoTransactionBegin(UITranslator.GetString(ProFitStringKeys.Undo_Description_Fitting_SwapFITStarted));
        }

        private void UndoTransactionEnd()
        {
            GlobalFittingData.Instance.UndoMgr.UndoTransactionEnd();
        }

        private void UndoTransactionRollBack()
        {
            if (!_dataSerialized)
            {
                return;
            }

            _dataSerialized = false;
            foreach (var wizardViewModel in _wizardViewModels.OfType<SelectOptionsViewModel>())
            {
                // Adjustment tracking is turned off on every SelectOptions panel, so the
                // rollback's changes are made with tracking off.
                wizardViewModel.DeviceAcousticOptionsPanel.TrackAdjustmentChanges = false;
            }

            GlobalFittingData.Instance.UndoMgr.UndoTransactionRollBack();
        }
    }
}
