/*
 * Drives the manual gain acclimation (experience level) screen for up to two ears. SetActive reads
 * each supported side's gain acclimation feature into a pair. It then builds a single-side child
 * view model for each ear that has a virtual hearing aid, and subscribes to auto acclimation and
 * undo stack events. SetInactive reverses all of that. RefreshAdjustmentViewModels rebuilds the
 * binaural experience level adjustment and gives it a side filter based on automatic mode.
 * ExpMgrButtonCommand applies a chosen level; choosing Experienced on an ear with auto acclimation
 * on first tries to switch auto acclimation off. UpdateUI refreshes the children and re-evaluates
 * the command.
 */
using System;
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.SessionNotes;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.GainAcclimation;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Controls.WPF;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ManualAcclimationViewModel : SupportedSideAdjustmentFittingViewModel
    {
        #region Data
        /// <summary>
        /// Indexed by side. An entry is null when that side is unsupported, has no virtual hearing
        /// aid or has no acclimation component.
        /// </summary>
        private Pair<IGainAcclimationFeature> _gainAcclimationFeatures;

        // Child view models
        private ManualAcclimationSingleSideViewModel _leftSideViewModel;
        private ManualAcclimationSingleSideViewModel _rightSideViewModel;
        private IBestFitProvider _bestFitProvider;
        #endregion Data

        #region Construction
        [ImportingConstructor]
        public ManualAcclimationViewModel
            (IFittingViewModelContext context,
            IBestFitProvider bestFitProvider) 
            : base(context)
        {
            _bestFitProvider = bestFitProvider;
        }
        #endregion Construction

        #region SetActive
        protected override void SetActive()
        {
            // Starts both sides at null, so a side outside SupportedSide stays null and counts as
            // not automatic in the side filter.
            _gainAcclimationFeatures = new Pair<IGainAcclimationFeature>(null, null);

            foreach (FittingSide side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                // Without a virtual hearing aid, the null-conditional yields a null feature
                // instead of throwing.
                IGainAcclimationFeature feature = GetInstrument(side.ToSide()).VirtualHearingAid?.GetComponent<IGainAcclimationFeature>();
                _gainAcclimationFeatures.SetValue(side.ToSide(), feature);
            }

            // A child is created only for an ear with an aid. Otherwise the property keeps its
            // earlier value, which is null after construction or SetInactive.
            if (RightFI.VirtualHearingAid != null)
            {
                RightSideViewModel = new ManualAcclimationSingleSideViewModel(this, FittingSide.Right);
            }

            if (LeftFI.VirtualHearingAid != null)
            {
                LeftSideViewModel = new ManualAcclimationSingleSideViewModel(this, FittingSide.Left);
            }

            // The instance is shared, so these subscriptions must be paired with the removals in
            // SetInactive. Each extra activation without them would add another handler.
            AutoAcclimationViewModel.AutoAcclimationEnabledChanged += AutoAcclimationViewModel_AutoAcclimationEnabledChanged;
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged += UndoMgrOnUndoStackChanged;

            // Runs after the feature pair and the children are ready.
            base.SetActive();

        }
        protected override void SetInactive()
        {
            // Cleanup runs in the reverse order of SetActive: base first, then features, children
            // and event handlers.
            base.SetInactive();

            foreach (FittingSide side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                _gainAcclimationFeatures[side] = null;
            }

            RightSideViewModel = null;
            LeftSideViewModel = null;

            AutoAcclimationViewModel.AutoAcclimationEnabledChanged -= AutoAcclimationViewModel_AutoAcclimationEnabledChanged;
            GlobalFittingData.Instance.UndoMgr.UndoStackChanged -= UndoMgrOnUndoStackChanged;
        }

        public void ForceViewModelRefresh()
        {
            RefreshAdjustmentViewModels();
        }
        #endregion SetActive

        #region Methods
        protected override void RefreshAdjustmentViewModels()
        {
            // Passes the current composite, a factory holding the automatic-mode side filter, and
            // a per-instrument adjustment getter.
            ExperienceManagerAdjustment = RefreshAdjustmentViewModel(
                ExperienceManagerAdjustment,
                new ExperienceLevelOptionAdjustmentViewModelFactory(GetAutoAccEnabledSideFilter, true, true),
                GetExperienceManagerLevelAdjustment);


            // Refresh can be forced while inactive, so the children and the command are only
            // touched when the view is active.
            if (IsActive)
            {
                UpdateUI();
            }
        }
        /// <summary>
        /// Returns null for a side without a feature.
        /// </summary>
        public IGainAcclimationFeature GetGainAcclimationFeatureForSide(FittingSide side)
        {
            return _gainAcclimationFeatures[side];
        }
        #endregion Methods

        #region AdjustmentViewModels
        /// <summary>
        /// A missing aid or feature passes a null ExperienceLevel through to CreateAdjustmentInfo.
        /// </summary>
        private AdjustmentInfo<GainExperience> GetExperienceManagerLevelAdjustment(IFittingInstrument fi)
        {
            IManualGainAcclimationSubFeature manualGainAcclimationFeature = fi.VirtualHearingAid
                ?.GetComponent<IGainAcclimationFeature>()?.ManualGainAcclimation;

            return AdjustmentFittingViewModel.CreateAdjustmentInfo(
                manualGainAcclimationFeature?.ExperienceLevel,
                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringKeys.LeftRightDotString), false, UndoTextTypeOption.UseBaseText),
                SessionNotesAdjustmentDetailsFactory.CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment.PatientExperienceLevel));
        }
        #endregion AdjustmentViewModels

        #region IncomingEvents
        /// <summary>
        /// Removes from the requested sides every ear whose acclimation feature is in automatic
        /// mode, so both ears in automatic mode give an empty side. A side without a feature counts
        /// as not automatic and is kept.
        /// </summary>
        private FittingSide GetAutoAccEnabledSideFilter(FittingSide side)
        {
            foreach (FittingSide filterSide in side.GetSingleSideIterator())
            {
                if (_gainAcclimationFeatures[filterSide]?.IsInAutomaticMode == true)
                {
                    side = side.RemoveSide(filterSide);
                }
            }

            return side;
        }

        /// <summary>
        /// Undo or redo can change the stored experience level, so the adjustment is rebuilt to
        /// match.
        /// </summary>
        private void UndoMgrOnUndoStackChanged(object sender, EventArgs eventArgs)
        {
            RefreshAdjustmentViewModels();
        }

        /// <summary>
        /// Toggling auto acclimation changes which choices are allowed, so the children and
        /// CanExecute are refreshed.
        /// </summary>
        private void AutoAcclimationViewModel_AutoAcclimationEnabledChanged(object sender, System.EventArgs e)
        {
            UpdateUI();
        }
        #endregion IncomingEvents

        #region Properties
        /// <summary>
        /// Injected by MEF. It must be set before SetActive, which subscribes to its event.
        /// </summary>
        [Import]
        public AutoAcclimationViewModel AutoAcclimationViewModel { get; set; }

        // Child view models
        public ManualAcclimationSingleSideViewModel RightSideViewModel
        {
            get => _rightSideViewModel;
            set => SetProperty(ref _rightSideViewModel, value);
        }
        public ManualAcclimationSingleSideViewModel LeftSideViewModel
        {
            get => _leftSideViewModel;
            set => SetProperty(ref _leftSideViewModel, value);
        }
        
        #region ExperienceManagerAdjustment
        private BinauralOptionAdjustmentCompositeViewModel _ExperienceManagerAdjustment;
        public BinauralOptionAdjustmentCompositeViewModel ExperienceManagerAdjustment
        {
            get => _ExperienceManagerAdjustment;
            set => SetProperty(ref _ExperienceManagerAdjustment, value);
        }

        private DelegateCommand _expMgrButtonCommand;
        /// <summary>
        /// Created on first access and then cached. Both delegates cast the parameter to
        /// NGIOptionAdjustmentChoice&lt;GainExperience&gt;, so any other parameter type throws.
        /// </summary>
        public DelegateCommand ExpMgrButtonCommand
        {
            get
            {
                if (null == _expMgrButtonCommand)
                {
                    _expMgrButtonCommand = new DelegateCommand(param =>
                    {
                        NGIOptionAdjustmentChoice<GainExperience> choice =
                            (NGIOptionAdjustmentChoice<GainExperience>)param;

                        TrackData.TrackExpienceLevelChanged(choice.Position);

                        // Ends true only when auto acclimation could not be switched off, and then
                        // the selection is skipped. Example: Experienced is chosen on the right
                        // ear with auto on, and the toggle runs and clears the enabled adjustment.
                        // TurnOffAutoAccIfPossible then returns true, the flag stays false, and
                        // the choice is selected.
                        bool throughAutoAccChangeExecuted = false;
                        if (IsLevelExperienced(choice) &&
                            IsAutoAccOn(choice.Side))
                        {
                            // Switching to Experienced when AutoAcclimation is On
                            throughAutoAccChangeExecuted = !TurnOffAutoAccIfPossible(choice.Side);
                        }

                        if (!throughAutoAccChangeExecuted)
                        {
                            try
                            {
                                // The busy cursor is restored in finally, even if selecting the
                                // choice throws.
                                ApplicationCursorManager.SetCursor(CursorType.Busy);
                                choice.IsSelected = true;
                            }
                            finally
                            {
                                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
                            }
                        }

                        // Runs on both paths, so the command reflects the new auto acclimation
                        // state.
                        UpdateUI();
                    },
                    param =>
                    {
                        NGIOptionAdjustmentChoice<GainExperience> choice =
                            (NGIOptionAdjustmentChoice<GainExperience>)param;

                        // Choices for sides outside the current side are never executable.
                        if (!CurrentSide.IsSideIncluded(choice.Side))
                        {
                            return false;
                        }

                        // With auto on, a choice is allowed only when that side's auto view model
                        // is in setup and the choice is Experienced. The execute handler covers
                        // exactly that case by switching auto off first.
                        return !IsAutoAccOn(choice.Side) ||
                               (AutoAcclimationViewModel.GetAutoAccViewModelForSide(choice.Side).AutoAccIsInSetup && IsLevelExperienced(choice));
                    });
                }

                return _expMgrButtonCommand;
            }
        }

        private bool TurnOffAutoAccIfPossible(FittingSide side)
        {
            AutoAcclimationSingleSideViewModel autoAccViewModel =
                AutoAcclimationViewModel.GetAutoAccViewModelForSide(side);
            // Returns false without acting when the toggle cannot run.
            if (autoAccViewModel.ToggleEnabledCommand.CanExecute(null))
            {
                autoAccViewModel.ToggleEnabledCommand.Execute(null);
                // Success is judged by reading the enabled adjustment after the toggle, not by
                // assuming Execute worked.
                return !AutoAcclimationViewModel.IsEnabledAdjustment.GetAdjustment(side).IsSelected;
            }

            return false;
        }

        private bool IsLevelExperienced(NGIOptionAdjustmentChoice<GainExperience> choice)
        {
            return choice.Position == GainExperience.Experienced;
        }

        private bool IsAutoAccOn(FittingSide side)
        {
            // A missing adjustment on either level counts as auto acclimation off.
            return AutoAcclimationViewModel.IsEnabledAdjustment?.GetAdjustment(side)?.IsSelected ?? false;
        }
        #endregion ExperienceManagerAdjustment
        #endregion Properties

        public void UpdateUI()
        {
            // Null children, as for an ear without an aid, are skipped.
            LeftSideViewModel?.UpdateUI();
            RightSideViewModel?.UpdateUI();

            // Makes WPF query CanExecute again for every choice bound to the command.
            ExpMgrButtonCommand.FireCanExecuteChanged();
        }
    }
}
