/*
 * Controls the on/off state of spatial awareness, the SpatialAdaptation adjustment class, on top
 * of the sound enhancement base class. It caches one bool adjustment per side for the instrument's
 * current preset. It subscribes to each cached adjustment's PositionChanged so that IsSelected is
 * raised again, and it re-reads a side only when that side's preset index has changed. Activating
 * the view refreshes these caches, and deactivating it detaches the handlers and clears them.
 * Every attempt to switch the feature on goes through a frequency-lowering conflict check, which
 * can prompt the user and cancel the change.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using ProFitStringEnums;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Zenrovio.Shared.Framework.MVVM;
using AdjustmentClassType = ProFit.Application.FittingViews.CommonViewModels.AdjustmentClassType;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class SpatialAwarenessClassViewModel : SoundEnhancementClassViewModel
    {
        /// <summary>
        /// Per-side cache of the spatial awareness adjustment for the preset that was last read. An
        /// entry stays null until RefreshDnnSpatialAwarenessEnabledAdjustment fills it, and both
        /// entries are reset to null on deactivation.
        /// </summary>
        private readonly Pair<IAdjustment<bool>> _dnnSpatialAwarenessEnabledAdjustments = new Pair<IAdjustment<bool>>(null, null);
        /// <summary>
        /// Preset index that each cached adjustment came from. A value of -1 means nothing has been
        /// read yet, so the next refresh fetches that side.
        /// </summary>
        private readonly Pair<int> _lastPresetRead = new Pair<int>(-1, -1);

        public SpatialAwarenessClassViewModel(bool allowCustomPrograms, IPromptForSettingConflict promptForSettingConflict,
            IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context) : base(AdjustmentClassType.SpatialAdaptation, allowCustomPrograms, wtsp,
            context)
        {
            EnableDnnSpatialAwarenessCommand = new DelegateCommand(EnableDnnSpatialAwareness);
            PromptForFrequencyLoweringConflict = promptForSettingConflict;
        }

        public override string SoundClassText => _wtsp.GetWinningTranslatedSynonym(Synonyms.SpatialAwareness, false);

        public override bool IsBinauralOnlyFeature => false;

        public IPromptForSettingConflict PromptForFrequencyLoweringConflict { get; }

        /// <summary>
        /// True only when every side yielded for SupportedSide has a cached adjustment whose
        /// Position is true. In a binaural fitting, one side that is off or not yet read makes it
        /// false.
        /// </summary>
        public bool IsSelected => SupportedSide.GetSingleDormerex2SideIterator()
            .All(side => IsSelectedForCurrentPreset(side.ToFittingSide()));

        /// <summary>
        /// Command that is bound to the "Enable" checkbox of the Spatial Awareness section,
        /// adjusts the value of the corresponding fitting adjustment (which is in option format).
        /// </summary>
        public DelegateCommand EnableDnnSpatialAwarenessCommand { get; private set; }

        /// <summary>
        /// The parameter must be a bool, or the cast throws.
        /// </summary>
        private void EnableDnnSpatialAwareness(object parameter)
        {
            var enable = (bool)parameter;

            // In a binaural fitting, a request to enable is turned into a disable when either
            // instrument lacks support. InstrumentSupportsDnnSpatialAwareness ignores its argument
            // in this mode, so both calls return the same answer.
            if (SupportedSide == FittingSide.Binaural)
            {
                // In case of binaural fitting, it can only be enabled if both instruments support it.
                if (!InstrumentSupportsDnnSpatialAwareness(LeftFI) || !InstrumentSupportsDnnSpatialAwareness(RightFI))
                {
                    enable = false;
                }
            }

            // Prefers the right side's view model and falls back to the left one when the right is
            // not an NGIOptionAdjustmentViewModel<bool>.
            var selectedAdjustment = ComfortClassAdjustment.RightAdjustment as NGIOptionAdjustmentViewModel<bool> ??
                                     ComfortClassAdjustment.LeftAdjustment as NGIOptionAdjustmentViewModel<bool>;

            // Writes only when the current choice differs from the request, and then selects the
            // first available option whose Position equals enable.
            if (selectedAdjustment.SelectedChoice.Position != enable)
            {
                selectedAdjustment.SelectedChoice =
                    selectedAdjustment.AvailableChoices.FirstOrDefault(option => option.Position == enable);
            }

            // Raised even when nothing was written, so a bound checkbox re-reads the real state,
            // for example after enable was forced to false above.
            OnPropertyChanged("IsSelected");
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Runs after the base class has rebuilt its view models, so the per-side caches, the
            // info popup and IsSelected follow the new state.
            RefreshAdjustments();
        }

        protected override void RefreshComfortClassAdjustmentsOfT()
        {
            this.RefreshComfortClassAdjustments<bool>();
        }

        /// <summary>
        /// Up/down view models for this class cancel changes through the frequency-lowering check
        /// and run their commands as transactions.
        /// </summary>
        protected override IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>()
        {
            return new MoveNextUpDownAdjustmentViewModelFactory<T>
            {
                CancelPositionChangeFunc = CancelIfConflictWithFrequencyLowering,
                UseTransactionalCommands = true
            };
        }

        /// <summary>
        /// A change made on one side is not copied to the other side.
        /// </summary>
        protected override bool ShouldApplyChangesBinaurally() => false;

        protected override void RefreshComfortClassAdjustment()
        {
            // Each instrument's entry is built by GetDnnSpatialAwarenessEnabledAdjustment.
            // Enabling goes through the same frequency-lowering check that the up/down factory
            // uses.
            ComfortClassAdjustment = this.RefreshAdjustmentViewModel(ComfortClassAdjustment,
                new OptionAdjustmentViewModelFactory<bool>(BinauralEnablingMode.OR)
                {
                    CancelPositionChangeFunc = CancelIfConflictWithFrequencyLowering
                },
                GetDnnSpatialAwarenessEnabledAdjustment);

            RefreshAdjustments();
        }

        protected override void SetActive()
        {
            base.SetActive();
            // After SetInactive has reset every cached preset to -1, this refresh fetches each
            // supported side again and re-attaches its handler.
            RefreshAdjustments();
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            // Detaches the PositionChanged handlers, so an inactive view no longer raises
            // IsSelected, and clears both caches.
            DisposeAdjustments();
        }

        /// <summary>
        /// Shows the info icon with the mismatch tooltip only when the helper reports a binaural
        /// support mismatch. Otherwise the icon is hidden and the earlier popup text is left
        /// unchanged.
        /// </summary>
        private void SetInfoPopupStatus()
        {
            // When "Both" sides are selected, warn the user if there is a binaural mismatch among HA supported levels
            if (AcousticAnalyzerAdjustmentHelpers.IsDnnSaSupportBinaurallyMismatched(
                    SupportedSide, LeftFI, RightFI))
            {
                InformationPopupText =
                    UITranslator.GetString(
                        ProFitStringKeys.
                            ProFit_SpatialAwarenessBinaurallyMismatchedTooltip);
                ShowInformationIcon = true;
            }
            else
            {
                ShowInformationIcon = false;
            }
        }

        private void RefreshAdjustments()
        {
            // Left and right are both refreshed before the popup check and the IsSelected
            // notification, so those read up-to-date caches.
            RefreshDnnSpatialAwarenessEnabledAdjustment(Side.Left);
            RefreshDnnSpatialAwarenessEnabledAdjustment(Side.Right);

            SetInfoPopupStatus();
            OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// Returns true to cancel a position change. Only switching on while frequency lowering is
        /// enabled in that preset prompts the user. If the user declines, the comfort class
        /// adjustment is rebuilt so the view shows the unchanged value, and the change is
        /// cancelled. presetIndex is read even when switching off, so it must always carry a value.
        /// </summary>
        private bool CancelIfConflictWithFrequencyLowering<T>(FittingSide side, T newPosition,
            int? presetIndex)
        {
            var frequencyLoweringEnabled = PromptForFrequencyLoweringConflict.IsFrequencyLoweringEnabled(presetIndex!.Value);

            if (newPosition is true && frequencyLoweringEnabled)
            {
                if (!PromptForFrequencyLoweringConflict.PromptUserToChangeFrequencyLowering(AdjustmentClassType
                        .SpatialAdaptation))
                {
                    RefreshComfortClassAdjustment();
                    return true;
                }
            }

            return false;
        }

        private void RefreshDnnSpatialAwarenessEnabledAdjustment(Side side)
        {
            var fi = GetInstrument(side);

            // For an unsupported instrument, whatever is already cached for that side is kept.
            if (!InstrumentSupportsDnnSpatialAwareness(fi))
            {
                return;
            }

            var lastAdjustment = _dnnSpatialAwarenessEnabledAdjustments[side];
            // Skips the re-read when the preset is unchanged. Example: with preset 0 cached,
            // switching to preset 2 gives 2 != 0, so the old adjustment is detached, the
            // adjustment for preset 2 is fetched, and 2 is stored.
            if (_lastPresetRead[side] == fi.CurrentPresetIndex)
            {
                return;
            }

            if (lastAdjustment != null)
            {
                // Detaching first stops the previous preset's adjustment from still raising
                // IsSelected.
                DetachFromAdjustmentEvents(lastAdjustment);
            }

            var adjustment =
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation,
                    fi.VirtualHearingAid, fi.CurrentPresetIndex);

            _dnnSpatialAwarenessEnabledAdjustments.SetValue(side, adjustment);
            _lastPresetRead.SetValue(side, fi.CurrentPresetIndex);


            AttachToAdjustmentEvents(adjustment);
        }

        /// <summary>
        /// Builds the comfort class entry for an instrument from three parts: the adjustment for
        /// its current preset, the undo text for this class, and the session-notes details for that
        /// preset.
        /// </summary>
        private AdjustmentInfo<bool> GetDnnSpatialAwarenessEnabledAdjustment(IFittingInstrument fi)
        {
            return AdjustmentFittingViewModel.CreateAdjustmentInfo(
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(
                    AdjustmentClassType.SpatialAdaptation, fi.VirtualHearingAid,
                    fi.CurrentPresetIndex), fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(
                    AdjustmentClassType.SpatialAdaptation,
                    _wtsp),
                AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType,
                    _wtsp, Instruments, CrosTransmitterSide, fi.CurrentPresetIndex), true);
        }

        private void AttachToAdjustmentEvents(IAdjustment<bool> adjustment)
        {
            adjustment.PositionChanged += Adjustment_PositionChanged;
        }

        private void DetachFromAdjustmentEvents(IAdjustment<bool> adjustment)
        {
            adjustment.PositionChanged -= Adjustment_PositionChanged;
        }

        private void Adjustment_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // Any position change on a cached adjustment raises IsSelected again, so a bound
            // checkbox follows it.
            OnPropertyChanged("IsSelected");
        }

        private void DisposeAdjustments()
        {
            foreach (var adjustment in _dnnSpatialAwarenessEnabledAdjustments)
            {
                DetachFromAdjustmentEvents(adjustment);
            }

            _dnnSpatialAwarenessEnabledAdjustments.SetValues(null, null);
            // Resetting both preset indices to -1 forces the next RefreshAdjustments to fetch and
            // re-attach every supported side.
            _lastPresetRead.SetValues(-1, -1);
        }

        private bool IsSelectedForCurrentPreset(FittingSide side)
        {
            // A side with no cached adjustment counts as not selected.
            return _dnnSpatialAwarenessEnabledAdjustments[side]?.Position ?? false;
        }

        /// <summary>
        /// Support is judged from preset 0 only. In a monaural fitting only fi is checked. In a
        /// binaural fitting fi is ignored and both instruments must have the adjustment.
        /// </summary>
        internal bool InstrumentSupportsDnnSpatialAwareness(IFittingInstrument fi)
        {
            if (SupportedSide != FittingSide.Binaural)
            {
                return AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation, fi.VirtualHearingAid, 0) != null;
            }

            return AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation, LeftFI.VirtualHearingAid, 0) != null &&
                   AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.SpatialAdaptation, RightFI.VirtualHearingAid, 0) != null;
        }
    }
}
