/*
 * View models for manual gain acclimation. A parent view model, while active, caches each side's
 * gain acclimation feature, builds per-side child view models and rebuilds the experience-level
 * adjustment. Each child reads its feature back through the parent. SetActive fills the feature
 * cache and subscribes to auto-acclimation and undo-stack events before calling the base, and
 * SetInactive reverses this. The experience-level button command works with automatic acclimation:
 * choosing Experienced on a side where it is on first tries to turn it off, and the selection is
 * skipped if that fails.
 */
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.ExperienceManager;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.ComponentModel.Composition;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    /// <summary>
    /// Per-side state for the view. It keeps no feature reference of its own and resolves it from
    /// the parent on each read, so it always reflects the parent's current cache.
    /// </summary>
    public class ManualAcclimationSingleSideViewModel : PropertyChangedViewModel
    {

        private ManualAcclimationViewModel _parentViewModel;
        private FittingSide _side;

        


        public ManualAcclimationSingleSideViewModel(ManualAcclimationViewModel parentViewModel, FittingSide side)
        {
            _parentViewModel = parentViewModel;
            _side = side;

        }

        /// <summary>
        /// Null when that side had no feature, or after the parent has cleared its cache in
        /// SetInactive.
        /// </summary>
        private IGainAcclimationFeature Feature => _parentViewModel.GetGainAcclimationFeatureForSide(_side);

        public bool IsTransitionSupported

        {
            // Reported as supported for every side without consulting the feature.
            get { return true; }
        }

        public bool IsExtraGainSupported
        {
            get
            {
                var feature = Feature;

                // True only when a feature exists and its experience-level position map contains
                // ExtraGain.
                return feature != null && feature.ManualGainAcclimation.ExperienceLevel.PositionMap.ContainsPosition(GainExperience.ExtraGain);


            }
        }

        /// <summary>
        /// Counts as off when no feature is cached for this side.
        /// </summary>
        public bool AutoAccIsOn => Feature?.IsInAutomaticMode ?? false;

        /// <summary>
        /// Raises change notifications for all three computed properties, since none of them
        /// notifies by itself.
        /// </summary>
        internal void UpdateUI()
        {
            OnPropertyChanged(nameof(IsExtraGainSupported));
            OnPropertyChanged(nameof(IsTransitionSupported));
            OnPropertyChanged(nameof(AutoAccIsOn));

        }
    }


    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManualAcclimationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        /// <summary>
        /// Filled per side in SetActive. An entry stays null for a side without a hearing aid or
        /// without the feature.
        /// </summary>
        private Pair<IGainAcclimationFeature> _gainAcclimationFeatures;
        private ManualAcclimationSingleSideViewModel _leftSideViewModel;
        private ManualAcclimationSingleSideViewModel _rightSideViewModel;
        private IBestFitProvider _bestFitProvider;
        private BinauralOptionAdjustmentCompositeViewModel _ExperienceManagerAdjustment;
        private DelegateCommand _expMgrButtonCommand;

        [Import]
        public AutoAcclimationViewModel AutoAcclimationViewModel { get; set; }

        [ImportingConstructor]
        public ManualAcclimationViewModel(IFittingViewModelContext context, IBestFitProvider bestFitProvider) 
            : base(context)
        {
            _bestFitProvider = bestFitProvider;
        }

        protected override void SetActive()
        {
            // Rebuilt on each activation, so the features come from the instruments present at
            // that time.
            _gainAcclimationFeatures = new Pair<IGainAcclimationFeature>(
                null, null);

            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                _gainAcclimationFeatures.SetValue(side, GetInstrument(side).VirtualHearingAid?.GetComponent<IGainAcclimationFeature>());
            }


            // A child is created only for a side with a hearing aid, so a one-sided fitting leaves
            // the other child null. UpdateUI guards for that with ?..
            if (RightFI.VirtualHearingAid != null)
            {
                RightSideViewModel = new ManualAcclimationSingleSideViewModel(this, FittingSide.Right);
            }

            if (LeftFI.VirtualHearingAid != null)
            {
                LeftSideViewModel = new ManualAcclimationSingleSideViewModel(this, FittingSide.Left);
            }
            // Handlers are added here and removed in SetInactive, so activation and deactivation
            // must alternate to avoid duplicate subscriptions.
            AutoAcclimationViewModel.AutoAcclimationEnabledChanged += AutoAcclimationViewModel_AutoAcclimationEnabledChanged;
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgrOnUndoStackChanged;


            base.SetActive();
        }


        protected override void SetInactive()
        {
            // Base deactivation runs first; then the cache and children are released and the
            // handlers detached.
            base.SetInactive();
            //Basic Release of references
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                _gainAcclimationFeatures[side] = null;
            }
            RightSideViewModel = null;
            LeftSideViewModel = null;

            AutoAcclimationViewModel.AutoAcclimationEnabledChanged -= AutoAcclimationViewModel_AutoAcclimationEnabledChanged;
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgrOnUndoStackChanged;
        }

        /// <summary>
        /// Forces the adjustment view models to be rebuilt, e.g. after defaults were restored.
        /// </summary>
        public void ForceViewModelRefresh()
        {
            RefreshAdjustmentViewModels();
        }

        protected override void RefreshAdjustmentViewModels()
        {
            // Rebuilds the experience-level adjustment through a factory that uses
            // GetAutoAccEnabledSideFilter to leave out sides in automatic mode, and
            // GetExperienceManagerLevelAdjustment to read each instrument.
            ExperienceManagerAdjustment = this.RefreshAdjustmentViewModel<GainExperience>(
                ExperienceManagerAdjustment,
                new ExperienceManagerOptionAdjustmentViewModelFactory(GetAutoAccEnabledSideFilter, true, true),
                GetExperienceManagerLevelAdjustment);

            // The adjustment is rebuilt even while inactive, but the UI is refreshed only while
            // active.
            if (IsActive)
            {
                UpdateUI();
            }


        }

        public IGainAcclimationFeature GetGainAcclimationFeatureForSide(FittingSide side)
        {
            // Reads the cache filled in SetActive, so it only gives features while the view model
            // is active.
            return _gainAcclimationFeatures[side];
        }

        private AdjustmentInfo<GainExperience> GetExperienceManagerLevelAdjustment(IFittingInstrument fi)
        {
            // Every step is null-conditional, so a missing hearing aid, feature or manual
            // acclimation yields a null adjustment passed to CreateAdjustmentInfo.
            var adj = fi.VirtualHearingAid?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation?.ExperienceLevel;
            return
                AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    adj,
                    new AdjustmentUndoTextInfo(
                        UITranslator.GetString(ProFitStringKeys.Adjust_Controls_GainExperience2), false, UndoTextTypeOption.UseBaseText));
        }

        /// <summary>
        /// Removes each single side whose feature is in automatic mode. For example, if both sides
        /// are passed and only the left is automatic, only the right remains.
        /// </summary>
        private FittingSide GetAutoAccEnabledSideFilter(FittingSide side)
        {
            foreach (var s in side.GetSingleSideIterator())
            {
                // A side without a feature counts as not automatic and is kept.
                if (_gainAcclimationFeatures[s]?.IsInAutomaticMode == true)
                {
                    side = side.RemoveSide(s);
                }
            }
            return side;
        }

        private void UndoMgrOnUndoStackChanged(object sender, EventArgs eventArgs)
        {
            // Any change to the undo stack rebuilds the adjustment, which also refreshes the UI
            // while active.
            RefreshAdjustmentViewModels();
        }

        private void AutoAcclimationViewModel_AutoAcclimationEnabledChanged(object sender, EventArgs e)
        {
            // Only the UI refresh is needed here; the adjustment itself is not rebuilt.
            UpdateUI();
        }



        public ManualAcclimationSingleSideViewModel RightSideViewModel
        {
            get { return _rightSideViewModel; }
            set
            {
                SetProperty(ref _rightSideViewModel, value);
            }
        }


        public ManualAcclimationSingleSideViewModel LeftSideViewModel
        {
            get { return _leftSideViewModel; }
            set
            {
                SetProperty(ref _leftSideViewModel, value);
            }
        }


        public BinauralOptionAdjustmentCompositeViewModel ExperienceManagerAdjustment
        {
            get
            {
                return _ExperienceManagerAdjustment;
            }

            set
            {
                SetProperty(ref _ExperienceManagerAdjustment, value);
            }
        }

        public DelegateCommand ExpMgrButtonCommand
        {
            get
            {
                if (_expMgrButtonCommand == null)
                {
                    _expMgrButtonCommand = new DelegateCommand(param =>
                    {
                        // The command parameter must be an experience-level choice; any other type
                        // fails the cast.
                        NGIOptionAdjustmentChoice<GainExperience> choice = (NGIOptionAdjustmentChoice<GainExperience>)param;

                        // track analytics data
                        DataTracking.TrackData.TrackExpienceLevelChanged((string)choice.Position);
                        bool skip = false;
                        // Auto acclimation has to be turned off first only when Experienced is
                        // chosen on a side where it is on.
                        if (IsLevelExperienced(choice) && IsAutoAccOn(choice.Side))
                        {
                            // The selection is skipped when auto acclimation could not be turned
                            // off.
                            skip = !TurnOffAutoAccIfPossible(choice.Side);

                        }
                        if (!skip)
                        {
                            try
                            {
                                // The wait cursor is restored in finally, even if applying the
                                // choice throws.
                                ApplicationCursorManager.SetCursor(CursorType.Wait);
                                choice.IsSelected = true;
                            }
                            finally
                            {
                                ApplicationCursorManager.RestoreFromCursor(CursorType.Wait);

                            }
                        }
                        // Runs whether or not the choice was applied, refreshing the children and
                        // the command's can-execute state.
                        UpdateUI();
                    },
                    param =>
                    {
                        NGIOptionAdjustmentChoice<GainExperience> choice =
                            (NGIOptionAdjustmentChoice<GainExperience>)param;

                        // Choices for a side that is not current are disabled.
                        if (!CurrentSide.IsSideIncluded(choice.Side))
                        {
                            return false;
                        }

                        // Enabled when auto acclimation is off on that side, or when it is in
                        // setup and the choice is Experienced. For example, auto on and in setup
                        // with a non-Experienced choice gives false.
                        return !IsAutoAccOn(choice.Side)
                               || (AutoAcclimationViewModel
                                       .GetAutoAccViewModelForSide(choice.Side).AutoAccIsInSetup && IsLevelExperienced(choice));
                    });
                }

                return _expMgrButtonCommand;
            }



        }

        private bool TurnOffAutoAccIfPossible(FittingSide side)
        {
            var vm = AutoAcclimationViewModel.GetAutoAccViewModelForSide(side);
            // Toggles auto acclimation only if its command allows it. Success is confirmed by
            // reading the enabled adjustment again: true only when it is now deselected.
            if (vm.ToggleEnabledCommand.CanExecute(null))
            {
                vm.ToggleEnabledCommand.Execute(null);
                return !AutoAcclimationViewModel.IsEnabledAdjustment.GetAdjustment(side).IsSelected;
            }

            // A command that cannot execute counts as failure, so the caller skips the selection.
            return false;
        }

        private bool IsLevelExperienced(NGIOptionAdjustmentChoice<GainExperience> choice)
        {
            return choice.Position == GainExperience.Experienced;
        }

        private bool IsAutoAccOn(FittingSide side)
        {
            // A missing adjustment for the side counts as off.
            return AutoAcclimationViewModel.IsEnabledAdjustment.GetAdjustment(side)?.IsSelected ?? false;
        }

        public void UpdateUI()
        {
            LeftSideViewModel?.UpdateUI();
            RightSideViewModel?.UpdateUI();

            // Makes the button query CanExecute again, because it depends on the auto acclimation
            // state. The first access also creates the command.
            ExpMgrButtonCommand.FireCanExecuteChanged();
        }
    }
}
