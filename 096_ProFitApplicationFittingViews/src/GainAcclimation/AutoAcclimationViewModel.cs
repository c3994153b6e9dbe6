/*
 * Presents automatic gain acclimation for both hearing instruments. It takes the acclimation
 * sub-feature of each side's virtual hearing aid, wraps its Duration, StartingLevel, IsPaused and
 * IsEnabled settings in binaural adjustment view models, and keeps one single-side view model per
 * present side. SetActive fills the per-side pair and subscribes to setting changes, and
 * SetInactive removes those handlers and clears the pair, so the two calls must stay paired.
 * Setting changes and undo stack changes lead either to UpdateUI or to a full rebuild of the
 * adjustments. Turning the feature on or off goes through ToggleEnabled, which may ask for
 * confirmation, and EnabledSideFilter, which decides whether the change spreads to the other side
 * in binaural mode.
 */
using System;
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Controls.CustomMessageCore;
using ProFit.Controls.General.WPF;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Shared.Framework.MVVM;
using ProFitStringEnums;

// ReSharper disable once CheckNamespace
namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary>
    /// The NonShared creation policy gives each import its own instance rather than one shared
    /// object.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class AutoAcclimationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        // Pair of current auto acc features
        private readonly Pair<IAutomaticGainAcclimationSubFeature> _autoAccFeatures = new Pair<IAutomaticGainAcclimationSubFeature>(null, null);

        private AutoAcclimationSingleSideViewModel _leftSideViewModel;

        private AutoAcclimationSingleSideViewModel _rightSideViewModel;

        private BinauralOptionAdjustmentCompositeViewModel _durationAdjustment;

        private BinauralOptionAdjustmentCompositeViewModel _startingLevelAdjustment;

        private BinauralBooleanAdjustmentCompositeViewModel _isPausedAdjustment;

        private BinauralBooleanAdjustmentCompositeViewModel _isEnabledAdjustment;

        /// <summary>
        /// Raised whenever either side's IsEnabled position changes, before the UI refresh.
        /// </summary>
        public event EventHandler AutoAcclimationEnabledChanged;

        [ImportingConstructor]
        public AutoAcclimationViewModel(IFittingViewModelContext context)
            : base(context)
        {
        }

        public IAutomaticGainAcclimationSubFeature GetAutoAccFeatureForSide(FittingSide side)
        {
            // Returns null while inactive or when the side has no feature.
            return _autoAccFeatures[side];
        }

        public AutoAcclimationSingleSideViewModel GetAutoAccViewModelForSide(FittingSide side)
        {
            // Any side other than Left, including a combined side or none, gets the right view
            // model.
            return side == FittingSide.Left ? _leftSideViewModel : _rightSideViewModel;
        }

        protected override void SetActive()
        {
            // Each side is wired only if its instrument is present. Handlers are attached only to
            // a non-null feature, but the pair entry and the single-side view model are set even
            // when the feature is null.
            if (RightFI != null)
            {
                var rightAutoAcc = RightFI.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>().AutomaticGainAcclimation;
                if (rightAutoAcc != null)
                {
                    rightAutoAcc.IsEnabled.PositionChanged += IsEnabled_PositionChanged;
                    rightAutoAcc.Duration.PositionChanged += Duration_PositionChanged;
                    rightAutoAcc.StartingLevel.PositionChanged += StartingLevel_PositionChanged;
                }

                _autoAccFeatures.Right = rightAutoAcc;
                RightSideViewModel = new AutoAcclimationSingleSideViewModel(this, FittingSide.Right);
            }

            if (LeftFI != null)
            {
                var leftAutoAcc = LeftFI.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>().AutomaticGainAcclimation;
                if (leftAutoAcc != null)
                {
                    leftAutoAcc.IsEnabled.PositionChanged += IsEnabled_PositionChanged;
                    leftAutoAcc.Duration.PositionChanged += Duration_PositionChanged;
                    leftAutoAcc.StartingLevel.PositionChanged += StartingLevel_PositionChanged;
                }

                _autoAccFeatures.Left = leftAutoAcc;
                LeftSideViewModel = new AutoAcclimationSingleSideViewModel(this, FittingSide.Left);
            }

            // Rebuilding on every undo stack change keeps the adjustment view models in step with
            // undone or redone values.
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgrOnUndoStackChanged;

            // Base activation runs last, after the features and side view models are in place.
            base.SetActive();
        }

        protected override void SetInactive()
        {
            // Handlers are removed from the instances stored in the pair, which are the same ones
            // SetActive subscribed to.
            base.SetInactive();

            if (RightFI != null)
            {
                if (_autoAccFeatures[FittingSide.Right] != null)
                {
                    _autoAccFeatures[FittingSide.Right].IsEnabled.PositionChanged -= IsEnabled_PositionChanged;
                    _autoAccFeatures[FittingSide.Right].Duration.PositionChanged -= Duration_PositionChanged;
                    _autoAccFeatures[FittingSide.Right].StartingLevel.PositionChanged -= StartingLevel_PositionChanged;
                }

                _autoAccFeatures.Right = null;
                RightSideViewModel = null;
            }

            if (LeftFI != null)
            {
                if (_autoAccFeatures[FittingSide.Left] != null)
                {
                    _autoAccFeatures[FittingSide.Left].IsEnabled.PositionChanged -= IsEnabled_PositionChanged;
                    _autoAccFeatures[FittingSide.Left].Duration.PositionChanged -= Duration_PositionChanged;
                    _autoAccFeatures[FittingSide.Left].StartingLevel.PositionChanged -= StartingLevel_PositionChanged;
                }

                _autoAccFeatures.Left = null;
                LeftSideViewModel = null;
            }

            // Must mirror the subscription in SetActive; otherwise the global undo manager would
            // keep a reference to this view model and keep calling it.
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgrOnUndoStackChanged;
        }

        public void ForceViewModelRefresh()
        {
            // Lets other code force the same rebuild that an undo stack change triggers.
            RefreshAdjustmentViewModels();
        }

        protected override void RefreshAdjustmentViewModels()
        {
            // Each call passes the current composite and a factory, and builds per-side adjustment
            // info from the pair, so a side with no feature supplies a null setting. Duration also
            // carries undo text taken from the translated duration label.
            DurationAdjustment = this.RefreshAdjustmentViewModel<AcclimationDuration>(DurationAdjustment,
                new OptionAdjustmentViewModelFactory<AcclimationDuration>(BinauralEnablingMode.OR),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(_autoAccFeatures[fi.Side]?.Duration, new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.AutomaticHearingOptimization_Duration), false, UndoTextTypeOption.UseBaseText)));

            StartingLevelAdjustment = this.RefreshAdjustmentViewModel<int>(StartingLevelAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(_autoAccFeatures[fi.Side]?.StartingLevel));

            IsPausedAdjustment = this.RefreshAdjustmentViewModel(IsPausedAdjustment,
                new BooleanAdjustmentViewModelFactory(),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(_autoAccFeatures[fi.Side]?.IsPaused));

            // The enabled adjustment uses EnabledSideFilter, so a change on one side may be
            // widened to both.
            IsEnabledAdjustment = this.RefreshAdjustmentViewModel(IsEnabledAdjustment,
                new GainAcclimationEnabledAdjustmentViewModelFactory(EnabledSideFilter),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(_autoAccFeatures[fi.Side]?.IsEnabled));

            // The rebuilt composites are announced only while active, because the setters below do
            // not notify on their own.
            if (IsActive)
                UpdateUI();
        }

        /// <summary>
        /// These plain field setters raise no change notification; UpdateUI raises it for all four
        /// adjustments by name.
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel DurationAdjustment
        {
            get => _durationAdjustment;
            set => _durationAdjustment = value;
        }

        public BinauralOptionAdjustmentCompositeViewModel StartingLevelAdjustment
        {
            get => _startingLevelAdjustment;
            set => _startingLevelAdjustment = value;
        }

        public BinauralBooleanAdjustmentCompositeViewModel IsPausedAdjustment
        {
            get => _isPausedAdjustment;
            set => _isPausedAdjustment = value;
        }

        public BinauralBooleanAdjustmentCompositeViewModel IsEnabledAdjustment
        {
            get => _isEnabledAdjustment;
            set => _isEnabledAdjustment = value;
        }

        public AutoAcclimationSingleSideViewModel RightSideViewModel
        {
            get => _rightSideViewModel;
            // Unlike the adjustments, the side view models notify bindings through SetProperty.
            set => SetProperty(ref _rightSideViewModel, value);
        }

        public AutoAcclimationSingleSideViewModel LeftSideViewModel
        {
            get => _leftSideViewModel;
            set => SetProperty(ref _leftSideViewModel, value);
        }

        /// <summary>
        /// Opens one event transaction over the given side, so the changes made inside it undo as one step under
        /// undoText (the single-side view models wrap their toggles and resets in it).
        /// </summary>
        internal IDisposable CreateUndoTransaction(FittingSide side, string undoText)
        {
            return EventTransactionManager.CreateEventTransactionForFittingSide(new EventTransactionContext(TransactionType.ChangeExperienceSettings) { UndoText = undoText }, side);
        }

        internal void ToggleEnabled(FittingSide side)
        {
            // Requires a non-null feature for the given side.
            var autoAcqFeatureForSide = _autoAccFeatures[side];
            // Turning off a side that is acclimating or paused shows a warning first and goes
            // ahead only on OK. The message box result comes back as a string and is compared with
            // the name of the OK result.
            if (autoAcqFeatureForSide.IsEnabled.Position &&
                (autoAcqFeatureForSide.State == AutomaticGainAcclimationState.Acclimating || autoAcqFeatureForSide.State == AutomaticGainAcclimationState.Paused))
            {
                var dialogResult = SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringKeys.tagARObyRESET),
                    UITranslator.GetString(ProFitStringKeys.HalfHearingOptimizationDeleteWarning),
                    MessageBoxButtons.OKCancel,
                    CustomMessageBoxIcon.Warning);
                if (dialogResult != DialogResult.OK.ToString())
                {
                    // On cancel nothing changes, but UpdateUI still re-raises the notifications so
                    // bound toggles reread the unchanged state.
                    UpdateUI();
                    return;
                }
            }

            var buttons = IsEnabledAdjustment.GetAdjustment(side);
            // Flipping IsSelected applies the change through the enabled adjustment, whose side
            // filter may extend it to the other side.
            buttons.IsSelected = !buttons.IsSelected;

            UpdateUI();
        }

        private FittingSide EnabledSideFilter(FittingSide side)
        {
            // Only binaural mode can widen the side; in any other mode the side passed in is
            // returned unchanged.
            if (CurrentSide == FittingSide.Binaural)
            {
                var fs = _autoAccFeatures[side];
                var ofs = _autoAccFeatures[side.OtherSide()];
                var oSide = side.OtherSide();
                // When turning this side on, the other side joins if it is Acclimated, or if it is
                // in Consent, in which case it is reset first. If it is Off, Acclimating, Paused
                // or absent, only this side changes.
                if (!fs.IsEnabled.Position)
                {
                    if (ofs != null)
                    {
                        switch (ofs.State)
                        {
                            case AutomaticGainAcclimationState.Acclimated:
                                side = side.AddSide(oSide);
                                break;
                            case AutomaticGainAcclimationState.Consent:
                                ofs.Reset();
                                side = side.AddSide(oSide);
                                break;
                        }
                    }
                }
                else
                {
                    // When turning this side off, the other side follows if it is Off or in
                    // Consent, or if both sides are Acclimating or Paused. For example, left
                    // Acclimating and right Paused gives Left plus Right. Any other state of the
                    // other side, or no other side, leaves just this side.
                    if (ofs?.State != null)
                    {
                        switch (ofs.State)
                        {
                            case AutomaticGainAcclimationState.Off:
                            case AutomaticGainAcclimationState.Consent:
                                side = side.AddSide(oSide);
                                break;
                            case AutomaticGainAcclimationState.Acclimating:
                            case AutomaticGainAcclimationState.Paused:
                                if (fs.State == AutomaticGainAcclimationState.Acclimating ||
                                    fs.State == AutomaticGainAcclimationState.Paused)
                                {
                                    side = side.AddSide(oSide);
                                }

                                break;
                        }
                    }
                }
            }

            return side;
        }

        private void StartingLevel_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            UpdateUI();
            // A starting-level change also makes each applicable instrument of CurrentSide raise
            // its model curves changed event.
            CurrentSide.DoForApplicableDORMEREX2Sides((side) => { GetInstrument(side).ForceModelCurvesChangedEvent(); });
        }

        private void Duration_PositionChanged(object sender, PositionChangedEventArgs<AcclimationDuration> e)
        {
            UpdateUI();
        }

        private void IsEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // Listeners learn of the enable change before the UI refreshes.
            AutoAcclimationEnabledChanged?.Invoke(this, EventArgs.Empty);
            UpdateUI();
        }

        internal void UpdateUI()
        {
            // The side view models update first, then the four adjustment properties are
            // re-announced so bindings pick up rebuilt or changed composites.
            _rightSideViewModel?.UpdateUI();
            _leftSideViewModel?.UpdateUI();

            OnPropertyChanged("DurationAdjustment");
            OnPropertyChanged("StartingLevelAdjustment");
            OnPropertyChanged("IsPausedAdjustment");
            OnPropertyChanged("IsEnabledAdjustment");
        }

        private void OnAudiogramChanged(object sender, EventArgs e)
        {
        }

        private void UndoMgrOnUndoStackChanged(object sender, EventArgs eventArgs)
        {
            RefreshAdjustmentViewModels();
        }
    }
}
