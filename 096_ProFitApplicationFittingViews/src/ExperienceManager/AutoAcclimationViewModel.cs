namespace ProFit.Application.FittingViews.ExperienceManager
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.GainAcclimation;

    using ProFit.Application.FittingLogicCore;
    using ProFit.Application.FittingLogicCore.SessionNotes;
    using ProFit.Application.FittingViews.AdjustmentBinding;
    using ProFit.Controls.CustomMessageCore;
    using ProFit.Controls.General.WPF;
    using ProFit.Framework.Components;

    using static ProFit.Controls.CustomMessageCore.SimpleCustomWpfMessageBox;

    using DialogResult = Shared.Framework.MVVM.DialogResult;
    using MessageBoxButtons = Shared.Framework.MVVM.MessageBoxButtons;

    /// <summary>
    /// viewmodel class for the AutoAcclimationView
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AutoAcclimationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        private readonly Pair<IAutomaticGainAcclimationSubFeature> _autoAccFeatures;

        private readonly Pair<IManualGainAcclimationSubFeature> _manualAccFeatures;

        private AutoAcclimationSingleSideViewModel _leftSideViewModel;

        private AutoAcclimationSingleSideViewModel _rightSideViewModel;

        private BinauralOptionAdjustmentCompositeViewModel _durationAdjustment;

        private BinauralOptionAdjustmentCompositeViewModel _startingLevelAdjustment;

        private BinauralBooleanAdjustmentCompositeViewModel _isPausedAdjustment;

        private BinauralBooleanAdjustmentCompositeViewModel _isEnabledAdjustment;

        /// <inheritdoc/>
        [ImportingConstructor]
        public AutoAcclimationViewModel(IFittingViewModelContext context)
            : base(context)
        {
            // Both sides start null and are only filled while the screen is active.
            this._autoAccFeatures = new Pair<IAutomaticGainAcclimationSubFeature>(null, null);
            this._manualAccFeatures = new Pair<IManualGainAcclimationSubFeature>(null, null);
        }

        /// <inheritdoc/>
        protected override void SetActive()
        {
            if (null != this.RightFI)
            {
                var gainAcclimationFeature = this.RightFI.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>();
                var autoAccFeature = gainAcclimationFeature?.AutomaticGainAcclimation;
                if (null != autoAccFeature)
                {
                    // The same handlers serve both ears; they do not look at the sender, so any
                    // change refreshes the whole screen.
                    autoAccFeature.IsEnabled.PositionChanged += this.IsEnabled_PositionChanged;
                    autoAccFeature.Duration.PositionChanged += this.Duration_PositionChanged;
                    autoAccFeature.StartingLevel.PositionChanged += this.StartingLevel_PositionChanged;
                }

                // Stored even when null, so a device without the feature leaves that side null and
                // the lambdas below yield no adjustment for it.
                this._autoAccFeatures.Right = autoAccFeature;
                this._manualAccFeatures.Right = gainAcclimationFeature?.ManualGainAcclimation;

                this.RightSideViewModel = new AutoAcclimationSingleSideViewModel(this, FittingSide.Right);
            }

            if (null != this.LeftFI)
            {
                var gainAcclimationFeature = this.LeftFI.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>();
                var autoAccFeature = gainAcclimationFeature?.AutomaticGainAcclimation;
                if (null != autoAccFeature)
                {
                    autoAccFeature.IsEnabled.PositionChanged += this.IsEnabled_PositionChanged;
                    autoAccFeature.Duration.PositionChanged += this.Duration_PositionChanged;
                    autoAccFeature.StartingLevel.PositionChanged += this.StartingLevel_PositionChanged;
                }

                this._autoAccFeatures.Left = autoAccFeature;
                this._manualAccFeatures.Left = gainAcclimationFeature?.ManualGainAcclimation;

                this.LeftSideViewModel = new AutoAcclimationSingleSideViewModel(this, FittingSide.Left);
            }

            // The subscription is balanced in SetInactive. Handlers must be added after the
            // features are stored, because the refresh reads _autoAccFeatures.
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += this.UndoMgrOnUndoStackChanged;
            // base.SetActive runs last, so feature pairs and side view models exist before
            // anything the base class triggers reads them.
            base.SetActive();
        }

        /// <inheritdoc/>
        protected override void SetInactive()
        {
            // Base deactivation runs before the handlers are detached and the features cleared.
            base.SetInactive();

            if (null != this.RightFI)
            {
                if (null != this._autoAccFeatures[FittingSide.Right])
                {
                    this._autoAccFeatures[FittingSide.Right].IsEnabled.PositionChanged -= this.IsEnabled_PositionChanged;
                    this._autoAccFeatures[FittingSide.Right].Duration.PositionChanged -= this.Duration_PositionChanged;
                    this._autoAccFeatures[FittingSide.Right].StartingLevel.PositionChanged -= this.StartingLevel_PositionChanged;
                }

                // Only the automatic features are cleared here; _manualAccFeatures keeps its last
                // values until the next SetActive overwrites them.
                this._autoAccFeatures.Right = null;
                this.RightSideViewModel = null;
             }

            if (null != this.LeftFI)
            {
                if (null != this._autoAccFeatures[FittingSide.Left])
                {
                    this._autoAccFeatures[FittingSide.Left].IsEnabled.PositionChanged -= this.IsEnabled_PositionChanged;
                    this._autoAccFeatures[FittingSide.Left].Duration.PositionChanged -= this.Duration_PositionChanged;
                    this._autoAccFeatures[FittingSide.Left].StartingLevel.PositionChanged -= this.StartingLevel_PositionChanged;
                }

                this._autoAccFeatures.Left = null;
                this.LeftSideViewModel = null;
            }

            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= this.UndoMgrOnUndoStackChanged;
        }

        /// <summary>
        /// Event is called when the AutoAcclimation Enabled state is changed
        /// </summary>
        public event EventHandler AutoAcclimationEnabledChanged;

        /// <summary>
        /// Refreshes this viewmodel's data.
        /// </summary>
        public void ForceViewModelRefresh()
        {
            this.RefreshAdjustmentViewModels();
        }
        
        /// <summary>
        /// gets the AutoAccFeature for the given side
        /// </summary>
        /// <param name="side">the side desired</param>
        /// <returns>the desired AutoAccFeature</returns>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "Reviewed. Suppression is OK here.")]
        public IAutomaticGainAcclimationSubFeature GetAutoAccFeatureForSide(FittingSide side)
        {
            return this._autoAccFeatures[side];
        }

        /// <summary>
        /// Gets the view model for the specified fitting side.
        /// </summary>
        /// <param name="side">The fitting side for the view model to be retrieved.</param>
        /// <returns>The view model for the specified fitting side.</returns>
        public AutoAcclimationSingleSideViewModel GetAutoAccViewModelForSide(FittingSide side)
        {
            // Any side other than Left, including Pair, returns the right view model.
            return side == FittingSide.Left ? this._leftSideViewModel : this._rightSideViewModel;
        }

        /// <inheritdoc/>
        protected override void RefreshAdjustmentViewModels()
        {
            // Each adjustment is rebuilt from the current per-side features. A missing side passes
            // null into CreateAdjustmentInfo.
            this.DurationAdjustment = this.RefreshAdjustmentViewModel(
                this.DurationAdjustment,
                new OptionAdjustmentViewModelFactory<AcclimationDuration>(BinauralEnablingMode.OR),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    this._autoAccFeatures[fi.Side]?.Duration,
                    new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GainAcclDuration), false, UndoTextTypeOption.UseBaseText)));

            this.StartingLevelAdjustment = this.RefreshAdjustmentViewModel(
                this.StartingLevelAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    this._autoAccFeatures[fi.Side]?.StartingLevel,
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GainAcclStartLevel)));

            this.IsPausedAdjustment = this.RefreshAdjustmentViewModel(
                this.IsPausedAdjustment,
                new BooleanAdjustmentViewModelFactory(),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    this._autoAccFeatures[fi.Side]?.IsPaused,
                    string.Empty));

            // The IsEnabled factory receives EnabledSideFilter and the manual features, so a
            // toggle in Pair mode can reach both ears.
            this.IsEnabledAdjustment = this.RefreshAdjustmentViewModel(
                this.IsEnabledAdjustment,
                new AutoAcclimationEnabledAdjustmentViewModelFactory(this.EnabledSideFilter, this._manualAccFeatures),
                fi => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    this._autoAccFeatures[fi.Side]?.IsEnabled,
                    new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GainAcclIsEnabled), false, UndoTextTypeOption.EnableDisable),
                    SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.AdjustmentGainAccIsEnabled)));

            // FeatureSupportedSide covers only the sides whose IsEnabled adjustment exists and is
            // Enabled. A missing feature counts as unsupported.
            this.FeatureSupportedSide = this._autoAccFeatures.GetTrueSide(x => x.IsEnabled?.Enabled ?? false);

            // Skips UI refresh while inactive, because side view models are null after
            // SetInactive.
            if (this.IsActive)
            {
                this.UpdateUI();
            }
        }

        /// <summary>
        /// Gets or sets the Duration Adjustment.
        /// AutomaticGainAcclimation.Duration
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel DurationAdjustment
        {
            get
            {
                return this._durationAdjustment;
            }

            set
            {
                this._durationAdjustment = value;
            }
        }

        /// <summary>
        /// Gets or sets the StartingLevel adjustment.
        /// AutomaticGainAcclimation.StartingLevel
        /// </summary>
        public BinauralOptionAdjustmentCompositeViewModel StartingLevelAdjustment
        {
            get { return this._startingLevelAdjustment; }
            set { this._startingLevelAdjustment = value; }
        }

        /// <summary>
        /// Gets or sets the IsPaused adjustment.
        /// AutomaticGainAcclimation.IsPaused
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel IsPausedAdjustment
        {
            get { return this._isPausedAdjustment; }
            set { this._isPausedAdjustment = value; }
        }

        /// <summary>
        /// Gets or sets the Enabled adjustment.
        /// AutomaticGainAcclimation.IsEnabled
        /// </summary>
        public BinauralBooleanAdjustmentCompositeViewModel IsEnabledAdjustment
        {
            get { return this._isEnabledAdjustment; }
            set { this._isEnabledAdjustment = value; }
        }

        /// <summary>
        /// Gets or sets the ViewModel for the right side
        /// </summary>
        public AutoAcclimationSingleSideViewModel RightSideViewModel
        {
            get
            {
                return this._rightSideViewModel;
            }

            set
            {
                this.SetProperty(ref this._rightSideViewModel, value, nameof(this.RightSideViewModel));
            }
        }

        /// <summary>
        /// Gets or sets the ViewModel for the left side
        /// </summary>
        public AutoAcclimationSingleSideViewModel LeftSideViewModel
        {
            get
            {
                return this._leftSideViewModel;
            }

            set { this.SetProperty(ref this._leftSideViewModel, value, nameof(this.LeftSideViewModel)); }
        }

        /// <summary>
        /// Toggles the Automatic Gain Accimation IsEnabled value for the specified side.
        /// </summary>
        /// <param name="side">The fitting side for the IsEnabled value to be toggled for.</param>
        internal void ToggleEnabled(FittingSide side)
        {
            // Assumes the feature for this side is present; ToggleEnabled is not guarded against a
            // null feature.
            var aac = this._autoAccFeatures[side];

            // If it is currently enabled and we are trying to disable it when accliming or paused we need to warn the user
            if (aac.IsEnabled.Position)
            {
                if (aac.State == AutomaticGainAcclimationState.Accliming || aac.State == AutomaticGainAcclimationState.Paused)
                {
                    // Any answer other than Yes cancels the toggle. UpdateUI still runs so the
                    // view drops the unconfirmed checkbox change and shows the model value again.
                    if (Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GAC_IsEnabled_Disable_WarningMsg), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.GAC_IsEnabled_Disable_WarningTitle), MessageBoxButtons.YesNo, CustomMessageBoxIcon.Warning) != DialogResult.Yes.ToString())
                    {
                        this.UpdateUI();
                        return;
                    }
                }
            }

            // The toggle goes through the adjustment rather than the feature. That way it passes
            // through EnabledSideFilter, undo and session notes.
            var isEnabled = this.IsEnabledAdjustment.GetAdjustment(side);
            isEnabled.IsSelected = !isEnabled.IsSelected;
            this.UpdateUI();
        }

        /// <summary>
        /// Widens the side an IsEnabled toggle applies to. Outside Pair mode the requested side is
        /// returned unchanged. In Pair mode the other side is added only when its acclimation state
        /// lets both ears move together, so a running acclimation on one ear is never restarted by
        /// a toggle on the other.
        /// </summary>
        private FittingSide EnabledSideFilter(FittingSide side)
        {
            if (this.CurrentSide != FittingSide.Binaural)
            {
                return side;
            }

            // Only otherAac is null-checked below; targetAac is dereferenced directly, so the
            // requested side must have an automatic acclimation feature.
            var targetAac = this._autoAccFeatures[side];
            var otherAac = this._autoAccFeatures[side.OtherSide()];
            var otherAccSide = side.OtherSide();

            // Always use the main flow when we are 'Pair' + autoAcc is on. User expects any aac option when pair selected to edit both fitting sides.
            if (!targetAac.IsEnabled.Position)
            {
                // AAC on 'other' side is at maximum, so enable the 'other' side too.
                if (otherAac?.State == AutomaticGainAcclimationState.Maximum)
                {
                    // Target is off and the other side is at Maximum, so one toggle turns both
                    // ears on without a reset.
                    side = side.AddSide(otherAccSide);
                }

                // AAC on 'other' side completed, so reset and enable the 'other' side.
                if (otherAac?.State == AutomaticGainAcclimationState.Completed)
                {
                    // A Completed acclimation on the other side is reset before it is added, so
                    // both ears start their acclimation together.
                    otherAac.Reset();
                    side = side.AddSide(otherAccSide);
                }
            }
            else
            {
                // Target is currently on. A null other side matches no case and leaves the side
                // unchanged.
                switch (otherAac?.State)
                {
                    // Default and completed have same use case in this filter.
                    case AutomaticGainAcclimationState.Default:
                    case AutomaticGainAcclimationState.Completed:
                        side = side.AddSide(otherAccSide);
                        break;

                    // A running or paused other side is only included when the target is running
                    // or paused too. This keeps one toggle from stopping acclimation on an ear
                    // that is not in the same state.
                    case AutomaticGainAcclimationState.Accliming:
                    case AutomaticGainAcclimationState.Paused:

                        if (targetAac.State == AutomaticGainAcclimationState.Accliming || targetAac.State == AutomaticGainAcclimationState.Paused)
                        {
                            side = side.AddSide(otherAccSide);
                        }
                        break;
                }
            }

            return side;
        }

        /// <summary>
        /// Handles the StartingLevel PositionChanged event
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event e</param>
        private void StartingLevel_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            this.UpdateUI();
            // StartingLevel changes the acclimated gain, so every applicable side raises a
            // model-curves event; without it the other ear's curve views stay stale.
            this.CurrentSide.DoForApplicableDORMEREX2Sides(
                s =>
                {
                    // need to force a model curves changed event to get both sides' viewmodel updated
                    this.GetInstrument(s).ForceModelCurvesChangedEvent();
                });
        }

        /// <summary>
        /// Handles the Duration PositionChanged event
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event e</param>
        private void Duration_PositionChanged(object sender, PositionChangedEventArgs<AcclimationDuration> e)
        {
            this.UpdateUI();
        }

        /// <summary>
        /// Handles the IsEnabled PositionChanged event
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event e</param>
        private void IsEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // Raised before UpdateUI so listeners can react before the side views refresh.
            this.AutoAcclimationEnabledChanged?.Invoke(this, EventArgs.Empty);

            this.UpdateUI();
        }

        /// <summary>
        /// Updates the UI from the internal data.
        /// </summary>
        internal void UpdateUI()
        {
            // Side view models may be null when the matching fitting instrument is absent, hence
            // the null checks.
            this._rightSideViewModel?.UpdateUI();
            this._leftSideViewModel?.UpdateUI();
            // The adjustment setters raise no change notification, so bindings are refreshed here
            // explicitly.
            this.OnPropertyChanged(nameof(this.DurationAdjustment));
            this.OnPropertyChanged(nameof(this.StartingLevelAdjustment));
            this.OnPropertyChanged(nameof(this.IsPausedAdjustment));
            this.OnPropertyChanged(nameof(this.IsEnabledAdjustment));
        }

        private void OnAudiogramChanged(object sender, EventArgs e)
        {
        }

        private void UndoMgrOnUndoStackChanged(object sender, EventArgs eventArgs)
        {
            // Undo and redo change feature positions without going through these adjustments, so
            // the adjustment view models are rebuilt on every undo-stack change.
            this.RefreshAdjustmentViewModels();
        }
    }
}
