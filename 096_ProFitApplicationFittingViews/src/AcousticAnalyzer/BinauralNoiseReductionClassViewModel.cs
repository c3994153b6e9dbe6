/*
 * Presents the binaural noise reduction row of the acoustic analyzer. The class view model keeps,
 * for each side, the noise reduction adjustment of that side's current preset, and reports whether
 * every supported side has it switched on. A per-side cell view model shows grey text when the
 * feature cannot be turned on. While active, RefreshAdjustments reloads the per-side adjustments
 * whenever the current preset index changes, and it subscribes to their position changes so that
 * IsSelected is raised again. SetInactive unsubscribes and resets that cache. The option and
 * up/down factories route position changes through a frequency lowering conflict check, which may
 * prompt the user and cancel the change.
 */
#pragma warning disable 1591
using System;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    public class BinauralNoiseReductionClassViewModel : SoundEnhancementClassViewModel
    {
        // The information popup's texts: a single-sided fitting, and two aids of different tiers.
        private const ProFitStringKeys SingleSidedBNRString = ProFitStringKeys.BNR_SingleSided_Popup_Message;
        private const ProFitStringKeys DifferentTieredBNRString = ProFitStringKeys.BNR_DifferentTiered_Popup_Message;

        /// <summary>
        /// Holds the noise reduction adjustment of each side's current preset, indexed by side.
        /// Both stay null until RefreshBNREnabledAdjustments loads them, and they remain null when
        /// either instrument lacks the feature, so IsSelected then reads false.
        /// </summary>
        private readonly Pair<IAdjustment<bool>> _bnrEnabledAdjustments =
            new Pair<IAdjustment<bool>>(null, null);

        /// <summary>
        /// Holds the preset index each side's adjustment was last loaded from. The value -1 means
        /// nothing is loaded, so the first refresh after construction or disposal loads the
        /// adjustment even for preset 0.
        /// </summary>
        private readonly Pair<int> _lastPresetRead =
            new Pair<int>(-1, -1);

        public BinauralNoiseReductionClassViewModel(bool allowCustomPrograms, IPromptForSettingConflict promptForSettingConflict,
            IWinningTranslatedSynonymProvider wtsp, IFittingViewModelContext context) :
            base(AdjustmentClassType.BinauralNoiseReduction, allowCustomPrograms, wtsp, context)
        {
            EnableBinauralNoiseReduction = new DelegateCommand(EnableBNR);
            PromptForFrequencyLoweringBnrConflict = promptForSettingConflict;
        }

        public override bool IsBinauralOnlyFeature => true;

        public IPromptForSettingConflict PromptForFrequencyLoweringBnrConflict { get; }

        /// <summary>
        /// Is true only if every side from the supported-side iterator has a loaded adjustment
        /// whose position is true. A side with no adjustment counts as off, so one side on and the
        /// other off gives false.
        /// </summary>
        public bool IsSelected => SupportedSide.GetSingleDormerex2SideIterator().All(side =>
            IsSelectedForCurrentPreset(side.ToFittingSide()));

        public DelegateCommand EnableBinauralNoiseReduction { get; private set; }

        private void EnableBNR(object parameter)
        {
            // The command parameter must be a boxed bool; the cast throws for anything else.
            var enable = (bool)parameter;

            // set on the adjustment so the UDBAVM doesnt have to take it into account
            var generalAdjustment = (ComfortClassAdjustment.RightAdjustment as NGIOptionAdjustmentViewModel<bool>) ??
                                    (ComfortClassAdjustment.LeftAdjustment as NGIOptionAdjustmentViewModel<bool>);

            // The right option view model is used when present, otherwise the left one. The choice
            // is replaced only when its position differs, so sending the current state again only
            // raises IsSelected.
            if (generalAdjustment.SelectedChoice.Position != enable)
            {
                generalAdjustment.SelectedChoice = generalAdjustment.AvailableChoices.FirstOrDefault(c => c.Position == enable);
            }

            OnPropertyChanged("IsSelected");
        }

        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();
            RefreshAdjustments();
        }

        protected override void RefreshComfortClassAdjustmentsOfT()
        {
            RefreshComfortClassAdjustments<bool>();
        }

        protected override void RefreshComfortClassAdjustment()
        {
            // The factory is built with OR, but the object initializer runs after the constructor,
            // so the mode in effect is AND. Position changes are handed to
            // CancelIfConflictWithFrequencyLowering.
            ComfortClassAdjustment = RefreshAdjustmentViewModel(ComfortClassAdjustment,
                new OptionAdjustmentViewModelFactory<bool>(BinauralEnablingMode.OR)
                {
                    CancelPositionChangeFunc = CancelIfConflictWithFrequencyLowering,
                    BinauralEnablingMode = BinauralEnablingMode.AND,
                },
                GetBNREnabledForOptionAdjustment);

            RefreshAdjustments();
        }


        protected override bool ShouldApplyChangesBinaurally()
        {
            return false;
        }

        private bool CancelIfConflictWithFrequencyLowering<T>(FittingSide side, T newPosition, int? presetIndex)
        {
            // Requires a preset index, because Value throws InvalidOperationException when it is
            // null.
            var fLowEnabled = PromptForFrequencyLoweringBnrConflict.IsFrequencyLoweringEnabled(presetIndex.Value);

            // Only switching on is checked. The change is cancelled when the new position is true,
            // frequency lowering is on for that preset, and the prompt returns false. Switching
            // off, or a prompt that returns true, lets the change go ahead.
            if (newPosition is true && fLowEnabled &&
                !PromptForFrequencyLoweringBnrConflict.PromptUserToChangeFrequencyLowering(AdjustmentClassType.BinauralNoiseReduction))
            {
                // Rebuilds the comfort adjustment from the still-unchanged setting before
                // returning true to cancel the change.
                RefreshComfortClassAdjustment();
                return true;
            }

            return false;
        }



        protected override PositionAdjustmentViewModel<T> CreatePositionAdjustmentViewModel<T>(
            GetPresetAdjustment<T> getPresetAdjustment, Side side, int presetIndex)
        {
            var fi = Instruments[side];
            // Returns null when the side has no virtual hearing aid or no getter was supplied.
            if (fi.VirtualHearingAid == null || getPresetAdjustment == null)
            {
                return null;
            }

            var adjustmentInfo = getPresetAdjustment(fi, presetIndex);

            var boolPresetInfo = adjustmentInfo as AdjustmentInfo<bool>;

            // Only boolean adjustment info is handled; any other kind yields null.
            if (boolPresetInfo == null)
            {
                return null;
            }
            // The preset's environment adjustment is passed only when the info tracks the preset's
            // enabled state; otherwise null is passed.
            var envAdjustments = adjustmentInfo.TracksPresetEnabled ? PresetUtils.GetEnvironmentsAdjustment(fi.VirtualHearingAid, adjustmentInfo.PresetIndex) : null;
            
            // The final cast yields null whenever T is not bool, since the created object is a
            // PositionAdjustmentViewModel<bool>.
            return new BinauralNoiseReductionPositionAdjustmentViewModel(fi.VirtualHearingAid, side, boolPresetInfo,
                boolPresetInfo.Adjustment.GetCatLabelForCurrentPosition(),envAdjustments) as PositionAdjustmentViewModel<T>;
 

        }

        protected override IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>()
        {
            // Up/down changes get the same frequency lowering check as the option adjustment and
            // use transactional commands.
            return new MoveNextUpDownAdjustmentViewModelFactory<T> { CancelPositionChangeFunc = CancelIfConflictWithFrequencyLowering, UseTransactionalCommands = true };
        }

        protected override void SetActive()
        {
            base.SetActive();
            RefreshAdjustments();
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            // Detaching on deactivation stops the stored adjustments from raising IsSelected while
            // the view is inactive, and it resets the preset cache.
            DisposeAdjustments();
        }
        private void RefreshAdjustments()
        {
            RefreshBNREnabledAdjustments(Side.Left);
            RefreshBNREnabledAdjustments(Side.Right);
            OnPropertyChanged("IsSelected");

            SetInfoPopupStatus();

        }

        private void SetInfoPopupStatus()
        {
            // A single-sided fitting takes precedence and shows its own message. The tier
            // comparison reads both instruments, so it runs only for two-sided fittings.
            if (SupportedSide.IsSingleSide())
            {
                InformationPopupText = UITranslator.GetString(SingleSidedBNRString);
                ShowInformationIcon = true;
                return;
            }
            if (LeftFI.VirtualHearingAid.HearingAidConfiguration.Tier != RightFI.VirtualHearingAid.HearingAidConfiguration.Tier)
            {
                InformationPopupText = UITranslator.GetString(DifferentTieredBNRString);
                ShowInformationIcon = true;
                return;
            }
            // When the tiers match on a two-sided fitting the icon is hidden, and the earlier
            // popup text is left as it is.
            ShowInformationIcon = false;
        }

        private void RefreshBNREnabledAdjustments(Side side)
        {
            // Both instruments must support the feature. If either lacks it, nothing is loaded,
            // and any earlier adjustments and cached indices stay as they were.
            var bothSidesSupportBNR = InstrumentSupportsBNR(LeftFI) && InstrumentSupportsBNR(RightFI);

            IFittingInstrument fi = Instruments[side];
            if (!bothSidesSupportBNR)
            {
                return;
            }

            var existingAdjustment = _bnrEnabledAdjustments[side];

            var presetIndex = fi.CurrentPresetIndex;
            // if its the same preset here, no need to refresh again
            if (_lastPresetRead[side] == presetIndex)
            {
                return;
            }

            // The handler is removed first, so a replaced adjustment no longer raises IsSelected.
            if (existingAdjustment != null)
            {
                DetachFromAdjustmentEvents(existingAdjustment);
            }

            IAdjustment<bool> newAdjustment = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.BinauralNoiseReduction, fi.VirtualHearingAid, fi.CurrentPresetIndex);
            _bnrEnabledAdjustments.SetValue(side, newAdjustment);
            // The index is cached only after the new adjustment is stored.
            _lastPresetRead.SetValue(side, presetIndex);

            AttachToAdjustmentEvents(newAdjustment);

        }


        /// <summary>
        /// Builds the comfort cell's adjustment info from the instrument's current preset, adding
        /// undo text and session-notes details. It is passed as the getter in
        /// RefreshComfortClassAdjustment.
        /// </summary>
        private AdjustmentInfo<bool> GetBNREnabledForOptionAdjustment(IFittingInstrument fi)
        {
            var adjustment = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.BinauralNoiseReduction, fi.VirtualHearingAid, fi.CurrentPresetIndex);


            return AdjustmentFittingViewModel.CreateAdjustmentInfo(adjustment, fi.CurrentPresetIndex,
                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(AdjustmentClassType.BinauralNoiseReduction, _wtsp),
                AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide, fi.CurrentPresetIndex),
                true);
        }

        
        
        private void AttachToAdjustmentEvents(IAdjustment<bool> adjustment)
        {
            // if one gets overwritten from a preset - we need to attach to the new one
            adjustment.PositionChanged += Adjustment_PositionChanged;
        }

        private void DetachFromAdjustmentEvents(IAdjustment<bool> adjustment)
        {
            adjustment.PositionChanged -= Adjustment_PositionChanged;
        }

        private void Adjustment_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            OnPropertyChanged("IsSelected");
        }

        private void DisposeAdjustments()
        {
            foreach (var adjustment in _bnrEnabledAdjustments)
            {
                DetachFromAdjustmentEvents(adjustment);
            }
            // Clearing both adjustments and resetting the indices to -1 forces a full reload on
            // the next refresh.
            _bnrEnabledAdjustments.SetValues(null, null);
            _lastPresetRead.SetValues(-1, -1);
        }

        private bool IsEnabledForCurrentPreset(FittingSide side)
        {
            // A missing adjustment reads as not enabled.
            return _bnrEnabledAdjustments[side]?.Enabled ?? false;
        }

        private bool IsSelectedForCurrentPreset(FittingSide side)
        {
            return _bnrEnabledAdjustments[side]?.Position ?? false;
        }



        /// <summary>
        /// Support is judged by whether the adjustment exists for preset 0 of the instrument, not
        /// for its current preset.
        /// </summary>
        internal static bool InstrumentSupportsBNR(IFittingInstrument fi)
        {
            // meco will have this, no need to use EA for this one
            // check to make sure its available for the tier
            return AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(AdjustmentClassType.BinauralNoiseReduction, fi.VirtualHearingAid, 0) != null;
        }
    }

    internal class BinauralNoiseReductionPositionAdjustmentViewModel : PositionAdjustmentViewModel<bool>
    {
        /// <summary>
        /// This text replaces the selection and performance text when noise reduction cannot be
        /// turned on for this side.
        /// </summary>
        private string _notAvailableString = UITranslator.GetString(ProFitStringKeys.AA_GrayMixed);

        public BinauralNoiseReductionPositionAdjustmentViewModel(IVirtualHearingAid vha, Side side, AdjustmentInfo<bool> adjustment, string toolTipTextBase, IAdjustment<EnvironmentName> presetEnvironmentAdjustment = null)
            : base(vha, side.ToFittingSide(), adjustment, toolTipTextBase, presetEnvironmentAdjustment)
        {
        }

        /// <summary>
        /// Returns false only when the position is false, the adjustment is disabled, and true is
        /// not among its enabled positions. For example, off and disabled with enabled positions
        /// {false} is unavailable, while enabled positions {false, true} is available.
        /// </summary>
        private bool IsAdjustmentAvailable()
        {
            if (Adjustment.Position == true)
            {
                return true;
            }

            // if its enabled and this is a not selected position, return true
            if (Adjustment.Enabled)
            {
                return true;
            }
            if (!Adjustment.Enabled)
            {
                return Adjustment.GetEnabledPositions().Contains(true);
            }
            return false;

        }

        /// <summary>
        /// Shows the grey placeholder instead of the selected position's text when the adjustment
        /// is unavailable.
        /// </summary>
        public override string CurrentSelectionText
        {
            get
            {
                if (!IsAdjustmentAvailable())
                {
                    return _notAvailableString;
                }
                return base.CurrentSelectionText;
            }
        }

        public override string GetPerformanceStringForPosition(int positionIndex)
        {
            if (!IsAdjustmentAvailable())
            {
                return _notAvailableString;
            }
            return base.GetPerformanceStringForPosition(positionIndex);
        }

        /// <summary>
        /// When unavailable, the base tooltip is kept while the grey text goes to the selection and
        /// performance strings. When available, the tooltip shows the performance string for that
        /// position instead.
        /// </summary>
        public override string GetToolTipForPosition(int positionIndex)
        {
            if (!IsAdjustmentAvailable())
            {
                return base.GetToolTipForPosition(positionIndex);
            }
            return base.GetPerformanceStringForPosition(positionIndex);
        }
    }
}
#pragma warning restore 1591
