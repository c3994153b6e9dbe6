using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Controls.General.WPF.FeatureAnimations;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.VirtualFitting.Features.Directionality;
using DirectionalityMode = PRINOZO.VirtualFitting.Features.Directionality.DirectionalityMode;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// Represents the adjustment model for directionality in the acoustic analyzer.
    /// </summary>
    public class DirectionalityComfortClassViewModel : ComfortClassViewModel
    {
        /// <summary>
        /// Rebuilt on every refresh; each entry lines up by position with one preset index from
        /// GetAllPresetIndices, so an existing view model is reused for the same slot.
        /// </summary>
        private IEnumerable<BinauralOptionAdjustmentCompositeViewModel> rollOffAdjustments;

        /// <summary>
        /// Flag to use supported side when getting/setting supported adjustment
        /// </summary>
        private bool _useSupportedSide;

        /// <summary>
        /// Fixed at construction: true only when the fitting is binaural but just one side exposes
        /// a directionality adjustment on its current preset.
        /// </summary>
        private readonly bool _isDirectionalitySupportedOnlyOnMonauralSideInBinauralFitting;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="allowCustomPrograms">Whether or not two different shared presets are allowed.
        /// This could be false for monaural and remote fittings where editing of shared presets is not allowed.</param>
        /// <param name="promptForSettingConflict">Interface for prompt user on frequency lowering conflicts</param>
        /// <param name="wtsp">WinningTranslatedSynonymProvider</param>
        /// <param name="context">Fitting context</param>
        public DirectionalityComfortClassViewModel(bool allowCustomPrograms,
            IPromptForSettingConflict promptForSettingConflict,
            IWinningTranslatedSynonymProvider wtsp,
            IFittingViewModelContext context) :
            base(AdjustmentClassType.Directionality,
            allowCustomPrograms, wtsp, context, AdjustmentClassType.None, AdjustmentClassType.DirectionalityE2E)
        {
            //Determine which side directionality will use for refreshing directionality UI/commands
            SideHelper visibleSupportedSides = new SideHelper();
            // A side counts as supported when its current preset yields a directionality
            // adjustment; other presets are not checked here.
            foreach (var side in SupportedSide.GetSingleDormerex2SideIterator())
            {
                var fi = GetInstrument(side);

                int presetIndex = fi.CurrentPresetIndex;
                var isOmniDirectionalitySupported = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<DirectionalityMode>(AdjustmentClassType.Directionality, fi.VirtualHearingAid,
                    presetIndex);

                if (isOmniDirectionalitySupported != null)
                {
                    visibleSupportedSides.Add(side);
                }
            }
            // Holds the union of the sides found above, so it names a single side when only one
            // instrument supports directionality.
            DirectionalitySupportedSide = visibleSupportedSides.Side;

            // When true, refreshes build view models against SupportedSide instead of CurrentSide
            // so the one capable side stays bound.
            _isDirectionalitySupportedOnlyOnMonauralSideInBinauralFitting = SupportedSide == FittingSide.Binaural
                && new SideHelper(DirectionalitySupportedSide).IsSingleSide;
            this.PromptForFrequencyLoweringConflict = promptForSettingConflict;
        }

        /// <summary>
        /// sound class text
        /// </summary>
        public override string SoundClassText
        {
            get { return _wtsp.GetWinningTranslatedSynonym(Synonyms.Directionality); }
        }

        /// <summary>
        /// Gets currently visible side
        /// </summary>
        public FittingSide DirectionalitySupportedSide { get; set; }

        /// <summary>
        /// Gets object which is responsible for showing conflict prompts related to frequency lowering vs directionality/spatial adaption
        /// </summary>
        public IPromptForSettingConflict PromptForFrequencyLoweringConflict { get; }

        /// <value>
        /// RollOffAdjustments
        /// </value>
        public IEnumerable<BinauralOptionAdjustmentCompositeViewModel> RollOffAdjustments
        {
            get { return rollOffAdjustments; }
            set { SetProperty(ref rollOffAdjustments, value); }
        }

        /// <summary>
        /// Gets tooltip text for ear-to-ear when disabled.
        /// </summary>
        public override string EarToEarToolTip
        {
            get
            {
                if (IsAnyInstrumentSupportsEarToEar())
                {
                    return null;
                }
                return UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.FCS_TriState_DirectionalEarToEar_ToolTip_PRCPath);
            }
        }

        /// <summary>
        /// Refreshes each of the adjustment view models backing the UI.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            base.RefreshAdjustmentViewModels();

            // Must be set before the base create methods run, because the overrides below read it
            // to pick the side; it is cleared again at the end.
            _useSupportedSide = _isDirectionalitySupportedOnlyOnMonauralSideInBinauralFitting;

            var output = new List<BinauralOptionAdjustmentCompositeViewModel>();
            var presets = GetAllPresetIndices();

            int viewModelIndex = 0;
            foreach (int presetIndex in presets)
            {

                // Passing the previous view model at the same index lets it be refreshed rather
                // than replaced.
                output.Add(
                    RefreshAdjustmentViewModel<LowFrequencyRollOffMode>(
                        RollOffAdjustments?.ElementAtOrDefault(viewModelIndex),
                        new IndexedMemoryOptionAdjustmentViewModelFactory<LowFrequencyRollOffMode>(),
                        (fi, preset) =>
                            AdjustmentFittingViewModel.CreateAdjustmentInfo(
                                fi.VirtualHearingAid.GetComponent<IDirectionalityFeature>()?.FeaturePresets[presetIndex].LowFrequencyRollOffMode,
                                presetIndex,
                                new AdjustmentUndoTextInfo(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MI_LFRollOff), false, UndoTextTypeOption.UseBaseText),
                                true)));
                // Advanced once per preset so the next lookup in RollOffAdjustments matches the
                // next preset.
                viewModelIndex++;
            }

            this.RollOffAdjustments = output;

            // Reset so later refreshes of other adjustments use CurrentSide again.
            _useSupportedSide = false;
        }

        /// <summary>
        /// what to do with BATRs
        /// </summary>
        protected override void RefreshComfortClassAdjustmentsOfT()
        {
            RefreshComfortClassAdjustments<DirectionalityMode>();
        }

        /// <summary>
        /// Overridden to allow sound class to specify binaural or memory-specific logic.
        /// </summary>
        protected override void RefreshComfortClassAdjustment()
        {
            // The try/finally makes sure the side flag is cleared even if building the view model
            // throws.
            try
            {
                _useSupportedSide = _isDirectionalitySupportedOnlyOnMonauralSideInBinauralFitting;

                ComfortClassAdjustment = RefreshAdjustmentViewModel<DirectionalityMode>(ComfortClassAdjustment, new DirectionalityOptionAdjustmentViewModelFactory
                {
                    AdjustmentName = SoundClassText,
                    ChoiceToolTipSource = ToolTipSource.Default,
                    CancelPositionChangeFunc = this.CancelIfConflictWithAnotherSetting
                },
                    (fi, preset) => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                        AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<DirectionalityMode>(ClassType, fi.VirtualHearingAid, preset),
                        preset,
                        AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(ClassType, _wtsp),
                        AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide, preset),
                        true));
            }
            finally
            {
                _useSupportedSide = false;
            }
        }

        /// <summary>
        /// Checks whether the new directionality position conflicts with frequency lowering or spatial adaptation
        /// and prompts the user to resolve the conflict.
        /// </summary>
        /// <returns>true if the position change is cancelled</returns>
        private bool CancelIfConflictWithAnotherSetting<T>(ProFit.Framework.Components.FittingSide side, T newPosition, int? presetIndex)
        {
            // check if frequency lowering enabled or spatial adaption is supported on the screen
            var isFrequencyLoweringEnabled = PromptForFrequencyLoweringConflict.IsFrequencyLoweringEnabled(
                presetIndex.Value);
            var isSpatialAdaptionEnabled =
                PromptForFrequencyLoweringConflict.IsSpatialAdaptationEnabled(presetIndex.Value);
            // Adaptive mode with frequency lowering on only prompts when spatial adaptation is
            // offered on this screen.
            if (((newPosition as DirectionalityMode) == DirectionalityMode.Adaptive) && isFrequencyLoweringEnabled &&
                PromptForFrequencyLoweringConflict.IsSpatialAdaptationAvailable())
            {
                // prompt the user if they want to proceed
                if (!PromptForFrequencyLoweringConflict.PromptUserToChangeFrequencyLowering(
                        AdjustmentClassType.SpatialAdaptation))
                {
                    // Declining the prompt writes the new mode directly to the current preset of
                    // each side, then rebuilds the view; returning true cancels the normal
                    // position change.
                    foreach (var fi in SupportedSide.GetSingleDormerex2SideIterator())
                    {
                        var instrument = GetInstrument(fi);
                        //change the directionality value.
                        var directionalityAdjustment = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<DirectionalityMode>(
                                AdjustmentClassType.Directionality, instrument.VirtualHearingAid,
                                        instrument.CurrentPresetIndex);

                        if (directionalityAdjustment != null)
                        {
                            directionalityAdjustment.TrySetPosition(newPosition as DirectionalityMode);
                        }
                    }

                    // Rebuilt so the control shows the position just written to the instruments.
                    RefreshComfortClassAdjustment();
                    return true;
                }
                else
                {
                    // Accepting the prompt turns frequency translation off on each side's current
                    // preset; the change then proceeds unless the check below cancels it.
                    foreach (var fi in SupportedSide.GetSingleDormerex2SideIterator())
                    {
                        var instrument = GetInstrument(fi);
                        var freqTransAdjustment = AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(
                                AdjustmentClassType.FrequencyTranslation, instrument.VirtualHearingAid,
                                        instrument.CurrentPresetIndex);

                        if (freqTransAdjustment != null)
                        {
                            freqTransAdjustment.TrySetPosition(false);
                        }
                    }
                }
            }

            // Leaving Adaptive while spatial adaptation is on asks to change the conflicting
            // settings; agreeing lets the change proceed, refusing redraws the old value and
            // cancels.
            if (newPosition as DirectionalityMode != DirectionalityMode.Adaptive && isSpatialAdaptionEnabled)
            {
                if (PromptForFrequencyLoweringConflict.PromptUserToChangeConflictingSettings(new List<AdjustmentClassType>
                {AdjustmentClassType.Directionality}))
                {
                    return false;
                }
                RefreshComfortClassAdjustment();
                return true;
            }

            return false;
        }

        /// <summary>
        /// gets an int adjustment of specific type from the VH
        /// </summary>
        protected override void RefreshTimeConstantsAdjustment()
        {
            // Time constants are always read from preset index 1, whatever memory is shown, and
            // combined across sides with OR.
            TimeConstantsAdjustment = RefreshAdjustmentViewModel(TimeConstantsAdjustment,
                new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR),
                (fi) => AdjustmentFittingViewModel.CreateAdjustmentInfo(
                    AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(TimeType, fi.VirtualHearingAid, 1),
                    AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(TimeType, _wtsp)));
        }

       /// <summary>
        /// The view model factory that will be used when building monaural adjustments.
        /// </summary>
        /// <typeparam name="T">The choice type</typeparam>
        /// <returns>The view model factory</returns>
        protected override IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>()
        {
            // The cast through object only succeeds when T is DirectionalityMode; any other T
            // throws at run time.
            IReadOnlyList<T> directionalityPositons = (IReadOnlyList<T>)(object)new List<DirectionalityMode>()
            {
                // This order is the sequence the up/down commands step through, from Omni to
                // Adaptive.
                DirectionalityMode.Omni,
                DirectionalityMode.Directional,
                DirectionalityMode.Dynamic,
                DirectionalityMode.Adaptive,
            };

            return new MoveNextUpDownAdjustmentViewModelFactory<T>()
            {
                PositionSequence = directionalityPositons,
                ToolTipTextType = ToolTipTextType.Adjust,
                UseTransactionalCommands = true,
                CancelPositionChangeFunc = this.CancelIfConflictWithAnotherSetting
            };
        }

        /// <summary>
        /// Create an option adjustment view model.
        /// </summary>
        /// <typeparam name="T">The choice type</typeparam>
        /// <param name="viewModelFactory">Factory used to create the view model for a monaural side.</param>
        /// <param name="getFittingAdjustment">Passed to the factory to get an adjustment.</param>
        /// <returns>The view model.</returns>
        protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(
            IOptionAdjustmentViewModelFactory<T> viewModelFactory,
            GetFittingAdjustment<T> getFittingAdjustment)
        {
            // Routes to the supported side during the directionality and roll-off refreshes,
            // otherwise to the current side.
            return CreateBinauralAdjustmentViewModel(
                viewModelFactory, 
                getFittingAdjustment,
                _useSupportedSide ? SupportedSide : CurrentSide);
        }

        /// <summary>
        /// Create a boolean adjustment view model.
        /// </summary>
        /// <param name="viewModelFactory">Factory used to create the view model for a monaural side.</param>
        /// <param name="getAdjustment">Passed to the factory to get an adjustment.</param>
        /// <returns>The view model.</returns>
        protected override BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(
            IBooleanAdjustmentViewModelFactory viewModelFactory,
            GetAdjustment getAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(
                viewModelFactory,
                getAdjustment,
                _useSupportedSide ? SupportedSide : CurrentSide);
        }

        /// <summary>
        /// Create an option adjustment view model.
        /// </summary>
        /// <typeparam name="T">The choice type</typeparam>
        /// <param name="viewModelFactory">Factory used to create the view model for a monaural side.</param>
        /// <param name="getPresetAdjustment">Passed to the factory to get an adjustment.</param>
        /// <returns>The view model.</returns>
        protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(
            IOptionAdjustmentViewModelFactory<T> viewModelFactory,
            GetPresetAdjustment<T> getPresetAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(
                viewModelFactory,
                getPresetAdjustment,
                _useSupportedSide ? SupportedSide : CurrentSide);
        }

        /// <summary>
        /// Hack to always position Low Frequency Roll Off to zero when it is disabled.
        /// </summary>
        public class AlwaysPositionZeroWhenDisabledAdjustmentProxy : FittingAdjustmentProxy<bool>
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="adjustment">The real adjustment</param>
            public AlwaysPositionZeroWhenDisabledAdjustmentProxy(IAdjustment<bool> adjustment) : base(adjustment)
            {
            }

            /// <value>
            /// Adjustment position
            /// </value>
            public override bool Position
            {
                get
                {
                    // A disabled adjustment always reports false, whatever the stored position;
                    // the setter still writes through.
                    if (RealAdjustment != null && !RealAdjustment.Enabled)
                    {
                        return false;
                    }
                    else
                    {
                        // Reached also when RealAdjustment is null, in which case this throws.
                        return RealAdjustment.Position;
                    }
                }
                set
                {
                    RealAdjustment.Position = value;
                }
            }
        }
    }
}
