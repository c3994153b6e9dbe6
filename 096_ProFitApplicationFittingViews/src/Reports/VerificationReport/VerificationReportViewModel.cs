/*
 * Assembles the verification report for one fitting side from its instrument. Each activation
 * calls BuildReport, which reads the side's instrument and virtual hearing aid to fill the device
 * information, audiogram, legend and adaptive feature properties, each set through SetProperty.
 * The graph and captures view models come in through the constructor and are adjusted only there.
 * The memory strings and HasCaptures are computed on each read. Setting Audiogram rebuilds the
 * audiogram part on its own, so that part can change between activations.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AcousticAnalyzer;
using ProFit.Application.FittingViews.AcousticOptions;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Application.FittingViews.RealTime;
using ProFit.Framework.Components;
using Media = System.Windows.Media;
using ProFit.Application.FittingViews.Reports.FittingReport;
using ProFit.Application.FittingViews.Reports.FittingReport.Data;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingViews.CommonViewModels;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using static ProFit.Application.FittingViews.Reports.FittingReport.FittingReportViewModel;
using PRINOZO.VirtualFitting.Features.Meco;

namespace ProFit.Application.FittingViews.Reports.VerificationReport
{
    /// <summary>
    ///     VM for the combined instrument data and final result graph on the fitting summary
    ///     session step.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VerificationReportViewModel : BinauralFittingViewModel, IVerificationReportVM
    {
        /// <summary>
        /// The constructor switches the graph to verification report mode, and GraphVM then exposes
        /// it unchanged.
        /// </summary>
        private readonly FittingGraphViewModel _graphVM;
        private readonly CaptureDisplayMenuReportViewModel _capturesVM;
        /// <summary>
        /// The selected display options of this menu become the legend entries.
        /// </summary>
        private readonly DisplayMenuViewModel _legendVM;
        private readonly SoundManagerViewModel _soundManagerViewModel;
        /// <summary>
        /// This is the side the report covers; it picks the instrument, the audiogram, the side
        /// name and the acoustic options text.
        /// </summary>
        private readonly FittingSide _side;

        private FittingAudiogram _audiogram;
        private IVerificationReportDeviceInformationVM _deviceInfo;
        private IVerificationReportAudiogramVM _audiogramInfo;
        /// <summary>
        /// Each BuildReport replaces this with a new collection; the only in-place change is the
        /// padding entry.
        /// </summary>
        private ObservableCollection<AdaptiveFeature> _adaptiveFeatures;
        private ObservableCollection<VerificationReportLegendItem> _legendItems;

        /// <summary>
        ///     Initializes a new instance of the <see cref="VerificationReportViewModel" /> class.
        /// </summary>
        [ImportingConstructor]
        public VerificationReportViewModel(IFittingViewModelContext context, FittingSide side,
            FittingGraphViewModel fittingGraphVM,
            CaptureDisplayMenuReportViewModel capturesVM,
            DisplayMenuViewModel legendVM,
            SoundManagerViewModel soundManagerViewModel) : base(context)
        {
            _side = side;
            _graphVM = fittingGraphVM;
            // Makes the graph report its type as the verification report, replacing the provider
            // it held before.
            _graphVM.CurrentGraphTypeProvider = new VerificationReportGraphFittingTypeProvider();
            // Limits real-time curves to the last six captures, matching the LastSixItemsView that
            // the captures view model offers.
            _graphVM.RealTimeData.ShowLastSixCaptures = true;
            _capturesVM = capturesVM;
            _legendVM = legendVM;
            _soundManagerViewModel = soundManagerViewModel;
        }

        /// <summary>
        ///     Provides access to whether acoustic options are supported, for tooltapi purposes.
        /// </summary>
        [Import]
        private LaunchAcousticOptionsViewModel AcousticOptionsToolTipProvider { get; set; }

        [Import]
        private SoundManagerViewModel SoundManagerViewModel { get; set; }


        /// <inheritdoc />
        protected override void SetActive()
        {
            // Base activation runs first and the report is rebuilt after it, so every activation
            // shows the instrument's current state.
            base.SetActive();
            BuildReport();
        }

        public IFittingInstrument FittingInstrument
        {
            get
            {
                // The instrument is looked up again on each read, so it follows whatever the
                // context holds for this side.
                return Instruments[_side];
            }
        }

        /// <inheritdoc />
        protected override void SetInactive()
        {
            // Deactivation adds nothing, and the built report stays in place until the next
            // activation.
            base.SetInactive();
        }

        public void BuildReport()
        {
            var vha = this.FittingInstrument.VirtualHearingAid;
            var instrumentInfo = InstrumentInfoViewModel.GetInstrumentInfo(this.FittingInstrument, _side, true);
            // Only the Value of the returned label/value pair is used, for the FittingFormula
            // entry.
            FittingReportViewModel.TryGetFittingFormula(vha, out var labelAndValue);

            // Receiver-in-canal shells label the matrix as gain; every other shell code labels it
            // as volume.
            string matrixLabel = vha.HearingAidConfiguration.ShellCode == ShellCode.ReceiverInCanal ? UITranslator.GetString(ProFitStringKeys.MATRIX_GAIN) : UITranslator.GetString(ProFitStringKeys.MATRIX_VOLUME);

            var header = new VerificationReportDeviceInformationViewModel
            {
                Side = _side,
                SideName = FittingReportUtils.GetSideName(NGConvertUtils.ToPrinozo(_side)),
                Model = instrumentInfo.DisplayName,
                SerialNumber = instrumentInfo.SerialNumber,
                InstrumentImage = instrumentInfo.InstrumentImage,
                Firmware = instrumentInfo.FirmwareVersion,
                FittingFormula = labelAndValue.Value,
                Matrix = vha.HearingAidConfiguration.MatrixPowerLevel,
                MatrixLabel = matrixLabel,
                AcousticOptions = GetAcousticOptionsString(),
            };

            DeviceInfo = header;
            // The audiogram section uses whatever Audiogram holds now, and a later Audiogram
            // assignment rebuilds it again.
            BuildAudiogram(_side);

            // The legend lists the selected curves from the menu, plus two shaded fill entries
            // when frequency translation is on for the current preset.
            var legendItemFactory = new VerificationReportLegendItemsFactory(_legendVM, IsFrequencyTranslationEnabled);
            LegendItems = new ObservableCollection<VerificationReportLegendItem>(legendItemFactory.GetItems());

            var adaptiveFeatureFactory = new VerificationReportAdaptiveFeaturesFactory(_side,
                this.FittingInstrument.CurrentPresetIndex,
                this.FittingInstrument,
                vha,
                _soundManagerViewModel);

            // The factory returns the features already sorted, for the current preset of this
            // side.
            AdaptiveFeatures = new ObservableCollection<AdaptiveFeature>(adaptiveFeatureFactory.GetSortedList());

            // An odd count gets one blank label/value entry, so the list always has an even
            // length; for example, five features become six and the last one is empty.
            if (AdaptiveFeatures.Count % 2 != 0)
            {
                AdaptiveFeatures.Add(new AdaptiveFeature(string.Empty, string.Empty));
            }
        }

        private void BuildAudiogram(FittingSide side)
        {
            // If Audiogram is null, null is passed as the side audiogram instead of throwing.
            AudiogramInfo = new VerificationReportAudiogramViewModel(_side,
                Audiogram?.AudiogramForSide(SideConversions.ToSide(side)));
        }

        /// <summary>
        /// Gets the acoustic options string.
        /// </summary>
        /// <returns>
        /// The current side's formatted acoustic options string. <see cref="string.Empty"/> if the fitting
        /// software property is set to disable acoustic options.
        /// </returns>
        private string GetAcousticOptionsString()
        {
            // Both the import and its support flag are checked, so a missing provider or
            // unsupported options give an empty string.
            if ((AcousticOptionsToolTipProvider != null)
                && AcousticOptionsToolTipProvider.AcousticOptionsSupported)
            {
                // The right page shows the right-hand text; every other side value uses the left
                // text.
                return _side != FittingSide.Right ? AcousticOptionsToolTipProvider.Status.LeftText : AcousticOptionsToolTipProvider.Status.RightText;
            }

            return string.Empty;
        }

        private bool IsFrequencyTranslationEnabled
        {
            get
            {
                // Both the preset check and the feature's own setting must be true. The && skips
                // the frequency translation component lookup when the preset check fails.
                var ftEnabledForPreset = PresetUtils.IsPresetEnabled(FittingInstrument.VirtualHearingAid, FittingInstrument.CurrentPresetIndex);
                // FeaturePresets is indexed by the current preset index, so that index must lie
                // within the feature's preset range.
                return ftEnabledForPreset && FittingInstrument.VirtualHearingAid.GetComponent<IFrequencyTranslationFeature>()
                    .FeaturePresets[FittingInstrument.CurrentPresetIndex].IsFrequencyTranslationEnabled.Position;
            }
        }

        /// <inheritdoc/>
        public FittingAudiogram Audiogram
        {
            get { return _audiogram; }
            set
            {
                // The field is stored before the rebuild because BuildAudiogram reads Audiogram.
                _audiogram = value;
                BuildAudiogram(_side);
            }
        }

        /// <inheritdoc />
        public IVerificationReportDeviceInformationVM DeviceInfo
        {
            get { return _deviceInfo; }
            set { SetProperty(ref _deviceInfo, value); }
        }

        /// <inheritdoc />
        public IVerificationReportAudiogramVM AudiogramInfo
        {
            get { return _audiogramInfo; }
            set { SetProperty(ref _audiogramInfo, value); }
        }

        /// <inheritdoc />
        public FittingGraphViewModel GraphVM
        {
            get { return _graphVM; }
        }

        /// <inheritdoc />
        public IReportCapturesViewModel CapturesVM
        {
            get { return _capturesVM; }
        }

        /// <inheritdoc />
        public ObservableCollection<AdaptiveFeature> AdaptiveFeatures
        {
            get { return _adaptiveFeatures; }
            set { SetProperty(ref _adaptiveFeatures, value); }
        }

        /// <inheritdoc />
        public ObservableCollection<VerificationReportLegendItem> LegendItems
        {
            get { return _legendItems; }
            set { SetProperty(ref _legendItems, value); }
        }

        /// <inheritdoc />
        public string MemoryEnvironmentString
        {
            get
            {
                // Gives the localized name of the current preset's environment, read again on each
                // access.
                return PresetUtils.GetLocalizedCurrentEnvironmentName(FittingInstrument.VirtualHearingAid,
                                                                               FittingInstrument.CurrentPresetIndex, false);
            }
        }

        /// <inheritdoc />
        public string MemorySettingsString
        {
            get
            {
                var vha = FittingInstrument.VirtualHearingAid;
                var modelAndTargetParameters = FittingInstrument.ModelAndTargetParameters;
                // The acoustic settings are modeled for the current preset, using the coupler and
                // input stimulus from the instrument's model and target parameters.
                var acousticSettings =
                    vha.GetComponent<IModelingResponseService>()
                       .GetCurrentAcousticSettings(FittingInstrument.CurrentPresetIndex,
                                                   modelAndTargetParameters.Coupler,
                                                   modelAndTargetParameters.InputStimulus);
                // Invariant formatting keeps the decimal point fixed, so output 112.5, gain 40 and
                // slope 3 give 112.5/40/3 in every culture.
                return FormattableString.Invariant($"{acousticSettings.Output}/{acousticSettings.Gain}/{acousticSettings.Slope}");
            }
        }

        /// <inheritdoc />
        public bool ShouldShowMemorySettingsString
        {
            get
            {
                // No memory string for dedicated music memory.
                return !PresetUtils.IsDedicatedMusicPreset(FittingInstrument.VirtualHearingAid,
                                                                    FittingInstrument.CurrentPresetIndex);
            }
        }

        /// <inheritdoc />
        public bool HasCaptures => _capturesVM.HasCaptures;
    }
}
