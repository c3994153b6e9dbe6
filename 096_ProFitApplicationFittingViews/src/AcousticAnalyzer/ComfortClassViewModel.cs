/*
 * Builds the view model for one acoustic analyzer row that has a class adjustment. Each time the
 * screen reloads, the refresh override rebuilds four things: one view model per preset (left,
 * right and up/down binaural), a binaural option for the current preset, a time-constants option,
 * and an optional ear-to-ear switch. The per-preset collection is replaced as a whole, and the
 * view models it held before are disposed only after the new collection is set. Whether ear-to-ear
 * is supported, and which tooltips appear, depends on each side's adjustments, its wireless
 * pairing and its connectivity capability flags.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Features.AEC;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.CommonViewModels;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using ProFit.Controls.General.WPF;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace ProFit.Application.FittingViews.AcousticAnalyzer
{
    /// <summary>
    /// View Model used for all AcousticAnalyzer settings which have comfort class adjustment.
    /// </summary>
    public class ComfortClassViewModel : AdjustmentFittingViewModel
    {
        /// <summary>
        /// Passed to every helper that builds this row's header, undo text and session-notes text.
        /// </summary>
        protected IWinningTranslatedSynonymProvider _wtsp;

        private ObservableCollection<ComfortClassAdjustmentViewModel> _comfortClassAdjustments;
        private BinauralOptionAdjustmentCompositeViewModel _comfortClassAdjustment;
        private BinauralOptionAdjustmentCompositeViewModel _timeConstantsAdjustment;
        private BinauralBooleanAdjustmentCompositeViewModel _earToEarAdjustment;
        private bool _isEarToEarSupported;
        private bool _showInformationIcon;
        private string _informationIconText = string.Empty;

        /// <summary>
        /// When this is false during a remote fitting, SoundAdjustmentAvailable reports false even
        /// if an adjustment exists; it is virtual, so derived classes can change the default.
        /// </summary>
        public virtual bool ShouldEnableInCloud { get; set; } = true;

        /// <summary>
        /// The time and ear-to-ear types default to None, and an ear-to-ear type of None makes
        /// RefreshEarToEarAdjustment return without doing anything.
        /// </summary>
        public ComfortClassViewModel(AdjustmentClassType classType,
                                     bool allowCustomMemories,
                                     IWinningTranslatedSynonymProvider wtsp,
                                     IFittingViewModelContext context,
                                     AdjustmentClassType timeType = AdjustmentClassType.None,
                                     AdjustmentClassType earToEarType = AdjustmentClassType.None)
            : base(context)
        {
            ClassType = classType;
            TimeType = timeType;
            EarToEarType = earToEarType;
            AllowCustomMemories = allowCustomMemories;
            _wtsp = wtsp;
            // The header is computed once, from the first tuple item. Both text properties are
            // get-only, so later refreshes never change the row label.
            SoundClassText = RowHeaderText = AcousticAnalyzerAdjustmentHelpers.GetHeaderStringForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide).Item1;
        }
        #region Properties / properties backing fields

        public AdjustmentClassType ClassType { get; }

        public AdjustmentClassType TimeType { get; }

        public AdjustmentClassType EarToEarType { get; }

        public bool AllowCustomMemories { get; }

        public bool SoundAdjustmentAvailable
        {
            get
            {
                // Turning off remote fitting in the cloud takes priority over whether an
                // adjustment is available.
                if (!ShouldEnableInCloud && IsRemoteFitting)
                {
                    return false;
                }

                // This is false when the composite is still null, for example when
                // RefreshComfortClassAdjustment has not yet assigned one.
                return ComfortClassAdjustment?.ActiveAdjustment != null;
            }
        }

        public virtual string? SoundClassText { get; }

        public virtual string? RowHeaderText { get; }

        public ObservableCollection<ComfortClassAdjustmentViewModel> ComfortClassAdjustments
        {
            get => _comfortClassAdjustments;
            set => SetProperty(ref _comfortClassAdjustments, value);
        }

        public BinauralOptionAdjustmentCompositeViewModel ComfortClassAdjustment
        {
            get => _comfortClassAdjustment;
            set => SetProperty(ref _comfortClassAdjustment, value);
        }

        public BinauralOptionAdjustmentCompositeViewModel TimeConstantsAdjustment
        {
            get => _timeConstantsAdjustment;
            set
            {
                // SetProperty returns true only when the reference actually changes. The dependent
                // HasTimeConstantChoices notification is therefore raised only in that case.
                if (SetProperty(ref _timeConstantsAdjustment, value))
                {
                    RaisePropertyChanged(nameof(HasTimeConstantChoices));
                }
            }
        }

        /// <summary>
        /// This is false when no time-constants composite has been built yet.
        /// </summary>
        public bool HasTimeConstantChoices => TimeConstantsAdjustment?.ActiveAdjustment.AvailableChoices is not null;

        /// <summary>
        /// The translated text is formatted with SoundClassText as its single argument and is
        /// rebuilt on every read.
        /// </summary>
        public string TimeConstantsToolTip => String.Format(CultureInfo.CurrentCulture, ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.LD_NOTCH_SWITCHING_SPEED_A_SETTING_TOOLTIP), SoundClassText);

        public BinauralBooleanAdjustmentCompositeViewModel EarToEarAdjustment
        {
            get => _earToEarAdjustment;
            set => SetProperty(ref _earToEarAdjustment, value);
        }

        public bool IsEarToEarSupported
        {
            get => _isEarToEarSupported;
            set => SetProperty(ref _isEarToEarSupported, value);
        }

        /// <summary>
        /// A null result means no tooltip. The limitation text is shown only when neither
        /// capability check matches.
        /// </summary>
        public virtual string? EarToEarToolTip
        {
            get
            {
                // If any device supports enabling/disabling ear-to-ear LD then do not show the tooltip
                if (IsAnyInstrumentSupportsEarToEar())
                {
                    return null;
                }

                // NFMI devices do not show the tooltip
                if (Instruments.Either((fi, side) => IsNFMIDevice(fi.VirtualHearingAid?.HearingAidConfiguration.ConnectivityCapabilities)))
                {
                    return null;
                }

                return ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.LD_ENABLE_DISABLE_LIMITATION);
            }
        }

        #endregion


        #region AcousticAnalyzerPresetViewModel, ViewModelBase overrides

        /// <summary>
        /// Runs the full refresh, so the preset-enabled and preset-availability flags passed to
        /// each per-preset view model are read again from the hearing aids.
        /// </summary>
        public void RefreshForPresetEnabledChange()
        {
            RefreshAdjustmentViewModels();
        }

        protected override void SetActive()
        {
            base.SetActive();
        }

        protected override void SetInactive()
        {
            base.SetInactive();
        }

        /// <summary>
        /// Override from ViewModelBase. See <see cref="ViewModelBase.RefreshAdjustmentViewModels()"/>.
        /// This is called anytime the screen re-loads.
        /// </summary>
        protected override void RefreshAdjustmentViewModels()
        {
            // The base refresh runs first, and then the four adjustment groups of this row are
            // rebuilt in a fixed order.
            base.RefreshAdjustmentViewModels();
            RefreshComfortClassAdjustmentsOfT();
            RefreshComfortClassAdjustment();
            RefreshTimeConstantsAdjustment();
            RefreshEarToEarAdjustment();
        }

        #endregion


        #region Refresh methods

        /// <summary>
        /// Hook that selects the value type of the per-preset adjustments. Derived classes can
        /// override it to call the generic method with a different T.
        /// </summary>
        protected virtual void RefreshComfortClassAdjustmentsOfT() => RefreshComfortClassAdjustments<int>();

        /// <summary>
        /// Builds a new collection with one entry per index returned by GetAllPresetIndices. When
        /// the view model is inactive, the collection is left empty.
        /// </summary>
        protected void RefreshComfortClassAdjustments<T>()
        {
            // Matches the GetPresetAdjustment delegate used for the left and right position view
            // models. Because tracksPresetEnabled is true, CreatePositionAdjustmentViewModel also
            // fetches the environments adjustment for that preset.
            AdjustmentInfo<T>? GetPresetAdjustment(IFittingInstrument fi, int presetIdx) => CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<T>(ClassType, fi.VirtualHearingAid, presetIdx),
                                                                                                                               presetIdx,
                                                                                                                               AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(ClassType, _wtsp),
                                                                                                                               AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide, presetIdx),
                                                                                                                               true);

            // The previous collection is held here so it can be disposed after the property points
            // at the new one, which lets bound views switch away before the old view models are
            // torn down.
            var oldComfortClassAdjustments = ComfortClassAdjustments;
            var comfortClassAdjustments = new ObservableCollection<ComfortClassAdjustmentViewModel>();
            if (IsActive)
            {
                // For each preset, the up/down view model is created from a null existing
                // instance, so a fresh one is built every time. It uses SoundClassText as its
                // label and passes false as the last argument.
                foreach (var presetIndex in GetAllPresetIndices())
                {
                    comfortClassAdjustments.Add(CreateAdjustmentViewModel(
                        // Left Adjustment
                        CreatePositionAdjustmentViewModel<T>(GetPresetAdjustment, Side.Left, presetIndex),
                        // Right Adjustment
                        CreatePositionAdjustmentViewModel<T>(GetPresetAdjustment, Side.Right, presetIndex),
                        // UpDown Binaural Adjustment
                        RefreshAdjustmentViewModel(null,
                                                   GetUpDownAdjustmentViewModelFactory<T>(),
                                                   (fi) => CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<T>(ClassType, fi.VirtualHearingAid, presetIndex),
                                                                                presetIndex,
                                                                                AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(ClassType, _wtsp),
                                                                                AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide, presetIndex),
                                                                                true),
                                                   () => SoundClassText,
                                                   false),
                        CurrentSide,
                        ClassType,
                        presetIndex,
                        PresetUtils.IsFittingPreset(LeftFI.VirtualHearingAid, presetIndex),
                        PresetUtils.IsFittingPreset(RightFI.VirtualHearingAid, presetIndex),
                        PresetUtils.IsPresetEnabled(LeftFI.VirtualHearingAid, presetIndex),
                        PresetUtils.IsPresetEnabled(RightFI.VirtualHearingAid, presetIndex),
                        PresetUtils.IsCustomPreset(GetACurrentFittingInstrument().VirtualHearingAid, presetIndex)));
                }
            }
            // A new instance always differs from the old reference, so this always raises the
            // change notification.
            ComfortClassAdjustments = comfortClassAdjustments;

            // The old collection is null on the first refresh, so there is nothing to dispose
            // then.
            if (oldComfortClassAdjustments != null)
            {
                foreach (var vm in oldComfortClassAdjustments)
                {
                    vm.Dispose();
                }
            }
        }

        /// <summary>
        /// Factory hook. The default factory turns on transactional commands for the up/down view
        /// model.
        /// </summary>
        protected virtual IUpDownAdjustmentViewModelFactory<T> GetUpDownAdjustmentViewModelFactory<T>() => new UpDownAdjustmentViewModelFactory<T> { UseTransactionalCommands = true };

        protected virtual void RefreshComfortClassAdjustment()
        {
            // The existing composite is passed in so it can be reused, and each instrument
            // supplies its own current preset index. If the exception is thrown, the assignment is
            // skipped and ComfortClassAdjustment keeps its previous value, which can be null.
            try
            {
                ComfortClassAdjustment = RefreshAdjustmentViewModel(ComfortClassAdjustment,
                                                                    new OptionAdjustmentViewModelFactory<int>(BinauralEnablingMode.OR),
                                                                    (fi) => CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<int>(ClassType, fi.VirtualHearingAid, fi.CurrentPresetIndex),
                                                                                                 fi.CurrentPresetIndex,
                                                                                                 AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(ClassType, _wtsp),
                                                                                                 AcousticAnalyzerAdjustmentHelpers.GetSessionNotesAdjustmentDetailsForClassType(ClassType, _wtsp, Instruments, CrosTransmitterSide, fi.CurrentPresetIndex),
                                                                                                 tracksPresetEnabled: true));

            }
            catch (BinauralDifferencesNotSupportedException)
            {
            }
        }


        /// <summary>
        /// Factory hook for derived view models. The fitting-preset results from the caller arrive
        /// here as isLeftPresetAvailable and isRightPresetAvailable.
        /// </summary>
        protected virtual ComfortClassAdjustmentViewModel CreateAdjustmentViewModel<T>(PositionAdjustmentViewModel<T> leftVM,
            PositionAdjustmentViewModel<T> rightVM, UpDownBinauralAdjustmentViewModel upDownBinauralVM,
            FittingSide currentSide, AdjustmentClassType classType, int presetIndex, bool isLeftPresetAvailable,
            bool isRightPresetAvailable, bool isLeftPresetEnabled, bool isRightPresetEnabled, bool isCustomPreset)
        {
            return new ComfortClassAdjustmentViewModel(leftVM, rightVM, upDownBinauralVM, currentSide, classType, presetIndex, isLeftPresetAvailable, isRightPresetAvailable, isLeftPresetEnabled, isRightPresetEnabled, isCustomPreset);
        }

        protected virtual void RefreshTimeConstantsAdjustment()
        {
            // Reads the switching speed from the fixed preset index 1 on each instrument rather
            // than from the current preset. No preset index is passed to CreateAdjustmentInfo.
            TimeConstantsAdjustment = RefreshAdjustmentViewModel(TimeConstantsAdjustment,
                                                                 new OptionAdjustmentViewModelFactory<NoiseAdaptationSwitchingSpeed>(BinauralEnablingMode.OR),
                                                                 fi => CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<NoiseAdaptationSwitchingSpeed>(TimeType, fi.VirtualHearingAid, 1),
                                                                                            undoTextInfo: AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(TimeType, _wtsp)));
        }

        private void RefreshEarToEarAdjustment()
        {
            if (EarToEarType == AdjustmentClassType.None)
            {
                // Both EarToEarAdjustment and IsEarToEarSupported keep their previous values,
                // which are null and false unless an earlier refresh set them.
                return;
            }

            // Boolean composite read from the fixed preset index 1, with true passed as the final
            // argument.
            EarToEarAdjustment = RefreshAdjustmentViewModel(EarToEarAdjustment,
                                                            new BooleanAdjustmentViewModelFactory(),
                                                            fi => CreateAdjustmentInfo(AcousticAnalyzerAdjustmentHelpers.GetAdjustmentFromType<bool>(EarToEarType, fi.VirtualHearingAid, 1),
                                                                                       undoTextInfo: AcousticAnalyzerAdjustmentHelpers.GetAdjustmentUndoTextFromType(EarToEarType, _wtsp)),
                                                            true);
            // For a binaural fitting, both side adjustments must exist. For a single side, that
            // side's adjustment must exist, its aid must be wirelessly paired, and it must not be
            // a CROS device. Example: if the supported side is Left and the left adjustment exists
            // but the aid is unpaired, the result stays false.
            bool isEarToEarSupported = false;
            if (EarToEarAdjustment is not null)
            {
                if (SupportedSide == FittingSide.Binaural)
                {
                    if (EarToEarAdjustment.RightAdjustment is not null && EarToEarAdjustment.LeftAdjustment is not null)
                    {
                        isEarToEarSupported = true;
                    }
                }
                else if ((SupportedSide == FittingSide.Right && EarToEarAdjustment.RightAdjustment is not null) ||
                         (SupportedSide == FittingSide.Left && EarToEarAdjustment.LeftAdjustment is not null))
                {
                    // The side is converted with ToPrinozo to look up the matching instrument,
                    // whose fitting configuration is then checked for pairing.
                    var vha = GetInstrument(SupportedSide.ToPrinozo()).VirtualHearingAid;
                    isEarToEarSupported = vha.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().WirelessConfiguration.IsAidPaired() && !vha.IsCrosDevice();
                }
            }
            IsEarToEarSupported = isEarToEarSupported;
        }

        #endregion


        #region Utility / Helper methods

        /// <summary>
        /// Returns null when the side has no virtual hearing aid, when no delegate is given, or
        /// when the delegate produces no adjustment info. Callers receive that null as a missing
        /// side view model.
        /// </summary>
        protected virtual PositionAdjustmentViewModel<T>? CreatePositionAdjustmentViewModel<T>(GetPresetAdjustment<T> getPresetAdjustment, Side side, int presetIndex)
        {
            var fittingInstrument = Instruments[side];
            if (fittingInstrument.VirtualHearingAid is null || getPresetAdjustment is null)
                return null;

            var adjustmentInfo = getPresetAdjustment(fittingInstrument, presetIndex);
            if (adjustmentInfo is null)
                return null;

            // The environments adjustment is looked up only for adjustments that follow the
            // preset-enabled state. Otherwise it is null.
            var environmentAdjustment = adjustmentInfo.TracksPresetEnabled ? PresetUtils.GetEnvironmentsAdjustment(fittingInstrument.VirtualHearingAid, adjustmentInfo.PresetIndex) : null;
            return new PositionAdjustmentViewModel<T>(fittingInstrument.VirtualHearingAid,
                                                      SideConversions.ToFittingSide(side),
                                                      adjustmentInfo,
                                                      AdjustmentExtensions.GetCatLabelForCurrentPosition<T>(adjustmentInfo.Adjustment),
                                                      environmentAdjustment);
        }

        /// <summary>
        /// Without custom memories, only the visible presets are used; with them, the editable
        /// presets are used. A side not included in CurrentSide is passed as null, so if
        /// CurrentSide is Right, only the right instrument contributes indices.
        /// </summary>
        public IEnumerable<int> GetAllPresetIndices()
        {
            if (!AllowCustomMemories)
                return PresetUtils.GetVisiblePresetIndicesForAllInstruments(CurrentSide.IsSideIncluded(FittingSide.Left) ? LeftFI.VirtualHearingAid : null,
                                                                            CurrentSide.IsSideIncluded(FittingSide.Right) ? RightFI.VirtualHearingAid : null);

            return FittingInstrumentUtils.GetEditablePresetIndicesForAllInstruments(CurrentSide.IsSideIncluded(FittingSide.Left) ? LeftFI : null,
                                                                                    CurrentSide.IsSideIncluded(FittingSide.Right) ? RightFI : null);
        }

        /// <summary>
        /// The indices are enumerated again on every read. For example, three presets give false,
        /// and no presets give true.
        /// </summary>
        public bool PresetsVisibleIsEven => GetAllPresetIndices().Count() % 2 is 0;

        protected bool IsNFMIDevice(ConnectivityCapabilities? connectivityCapabilities)
        {
            // A null value is replaced by the enum's default value before the flag test.
            return connectivityCapabilities.GetValueOrDefault().HasFlag(ConnectivityCapabilities.EarToEarAudioStreaming);
        }

        /// <summary>
        /// An instrument without a virtual hearing aid is treated as lacking the ear-to-ear control
        /// flag.
        /// </summary>
        protected bool IsAnyInstrumentSupportsEarToEar()
        {
            return Instruments.Either((fi, side) =>
            {
                var vha = fi.VirtualHearingAid;
                if (vha is null)
                {
                    return false;
                }

                return vha.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.EarToEarControl);
            });
        }


        #endregion

        #region Help Icon
        /// <summary>
        /// Plain notifying property. Nothing in this class sets it, so it stays false unless a
        /// caller assigns it.
        /// </summary>
        public bool ShowInformationIcon
        {
            get { return _showInformationIcon; }
            set { SetProperty(ref _showInformationIcon, value); }
        }

        /// <summary>
        /// Backed by the information-icon field, which starts as an empty string and changes only
        /// through this setter.
        /// </summary>
        public string InformationPopupText
        {
            get { return _informationIconText; }
            set { SetProperty(ref _informationIconText, value); }
        }
        #endregion
    }
}
