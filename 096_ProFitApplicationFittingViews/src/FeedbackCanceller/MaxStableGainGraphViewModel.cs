/*
 * Builds one side's bar graph of max stable gain per frequency band, with axes, grid lines,
 * watermarks and a peak-added-stable-gain label. CalculateMaxStableGainBars rebuilds the model bar
 * list from the instrument's data provider and picks a directionality mode on the way. Refresh
 * then turns that list into grid lines, axes, bar view models, watermarks and label text, so
 * callers run it after a recalculation. Callers may read NeedsLargeRangeForYAxis to choose the y
 * range they pass to Refresh. Both grid line collections are registered for WPF collection
 * synchronization with their own lock objects, so bound views can read them while they are
 * replaced under those locks.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.FittingViews.FittingGraphs;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Windows.Data;
using ProFit.Application.FittingViews.Graphing;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using Shared.Framework.MVVM;


namespace ProFit.Application.FittingViews.FeedbackCanceller
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MaxStableGainGraphViewModel : BinauralFittingViewModel
    {
        private MaxStableGainDirectionality _maxStableGainDirectionalityMode;
        private List<MaxStableGainBar> _maxStableGainBars;
        public FittingGraphViewModel FittingGraphViewModel { get; set; }

        private readonly object _xAxisCollectionLock = new object();
        private readonly object _yAxisCollectionLock = new object();

        private LinearAxis _xAxis = new LinearAxis();
        private VerticalAxisData _yAxisData = new VerticalAxisData();
        private string _peakAddedStableGain = string.Empty;
        /// <summary>
        /// A value of -1 means no peak value; UpdatePeakAddedStableGain shows an empty label in
        /// that case.
        /// </summary>
        private double _peakAddedStableGainValue = -1;

        [ImportingConstructor]
        public MaxStableGainGraphViewModel(IFittingViewModelContext context, IWasSideOriginallyLiveProvider wasSideOriginallyLiveProvider, FittingSide side)
            : base(context)
        {
            Side = side;
            MaxStableGainBars = new MaxStableGainBarsViewModel(side);
            Watermarks = new MaxStableGainWatermarkViewModel(context, wasSideOriginallyLiveProvider, side);
            XAxisGridLines = new ObservableCollectionEx<BarGridLine>();
            YAxisGridLines = new ObservableCollectionEx<double>();
            // Any code that changes these collections must hold the same lock objects, as
            // UpdateXAxisGridLines and UpdateYAxis do.
            BindingOperations.EnableCollectionSynchronization(XAxisGridLines, _xAxisCollectionLock);
            BindingOperations.EnableCollectionSynchronization(YAxisGridLines, _yAxisCollectionLock);
            // Starts with the large y range. XAxisGridLines is still empty here, so the first x
            // axis spans 0 to 1. The bars are built but get no view models until Refresh runs.
            UpdateYAxis(true);
            UpdateXAxis();
            CreateMaxStableGainBars(false);
        }

        public FittingSide Side { get; }
        public MaxStableGainBarsViewModel MaxStableGainBars { get; }
        public MaxStableGainWatermarkViewModel Watermarks { get; }
        public bool PresetInitializationInProgress { get; private set; }
        public bool IsCurrentMemoryEnabled
        {
            get
            {
                return FittingInstrument.IsCurrentPresetEnabled();
            }
        }

        /// <summary>
        /// True only when the provider reports both omni and directional, which is the one case
        /// where a user-chosen mode can be kept.
        /// </summary>
        private bool IsDynamic
        {
            get
            {
                return MaxStableGainDataProvider.IsOmni && MaxStableGainDataProvider.IsDirectional;
            }
        }

        public bool IsOmni
        {
            get
            {
                return MaxStableGainDataProvider.IsOmni;
            }
        }

        public bool IsDirectional
        {
            get
            {
                return MaxStableGainDataProvider.IsDirectional;
            }
        }

        /// <summary>
        /// Capable when currently omni, or when the hearing aid has a directionality feature
        /// component; a null hearing aid gives false.
        /// </summary>
        public bool IsOmniCapable
        {
            get
            {
                if (IsOmni)
                {
                    return true;
                }
                else
                {
                    return VirtualHearingAid?.GetComponent<IDirectionalityFeature>() != null;
                }
            }
        }

        public bool IsDirectionalCapable
        {
            get
            {
                if (IsDirectional)
                {
                    return true;
                }
                else
                {
                    return VirtualHearingAid?.GetComponent<IDirectionalityFeature>() != null;
                }
            }
        }

        /// <summary>
        /// Only a real change raises NeedsRefresh and pushes the mode to the data provider for
        /// display.
        /// </summary>
        public MaxStableGainDirectionality MaxStableGainDirectionalityMode
        {
            get => _maxStableGainDirectionalityMode;
            set
            {
                if (SetProperty(ref _maxStableGainDirectionalityMode, value))
                {
                    NeedsRefresh?.Invoke(this, EventArgs.Empty);
                    MaxStableGainDataProvider.CurrentDirectionalityModeForDisplay = MaxStableGainDirectionalityMode;
                }
            }
        }

        /// <summary>
        /// Applies an automatically chosen mode with the same notification and provider update as
        /// the public setter, but without raising NeedsRefresh.
        /// </summary>
        private void SetMaxStableGainDirectionalityMode(MaxStableGainDirectionality value)
        {
            if (_maxStableGainDirectionalityMode != value)
            {
                _maxStableGainDirectionalityMode = value;
                OnPropertyChanged(nameof(MaxStableGainDirectionalityMode));
                MaxStableGainDataProvider.CurrentDirectionalityModeForDisplay = MaxStableGainDirectionalityMode;
            }
        }

        public LinearAxis XAxis
        {
            get => _xAxis;
            set => SetProperty(ref _xAxis, value);
        }

        public VerticalAxisData YAxisData
        {
            get => _yAxisData;
            set => SetProperty(ref _yAxisData, value);
        }

        public ObservableCollectionEx<BarGridLine> XAxisGridLines { get; }
        public ObservableCollectionEx<double> YAxisGridLines { get; }

        public event EventHandler<EventArgs> NeedsRefresh;

        /// <summary>
        /// Rebuilds only the model bar list; Refresh must follow before the view changes.
        /// </summary>
        public void CalculateMaxStableGainBars(bool presetIndexChanging = false)
        {
            CreateMaxStableGainBars(presetIndexChanging);
        }
        public void Refresh(bool useLargeRangeForYAxis)
        {
            // Grid lines are updated first because UpdateXAxis sizes the x range from
            // XAxisGridLines.Count. The empty property name at the end notifies all properties at
            // once.
            UpdateXAxisGridLines();
            UpdateXAxis();
            UpdateYAxis(useLargeRangeForYAxis);

            List<MaxStableGainBarViewModel> Bars = new List<MaxStableGainBarViewModel>();
            foreach (var bar in _maxStableGainBars)
            {
                Bars.Add(new MaxStableGainBarViewModel(bar));
            }
            MaxStableGainBars.Bars = Bars;
            Watermarks.RefreshWatermarks();
            UpdatePeakAddedStableGain();
            RaisePropertyChanged(string.Empty);
        }

        private void CreateMaxStableGainBars(bool presetIndexChanging)
        {
            // Resets the list first, so when any condition fails the graph has no bars and the x
            // grid lines fall back to channels or defaults.
            _maxStableGainBars = new List<MaxStableGainBar>();
            if (MaxStableGainDataProvider.IsPresetEnabled && MaxStableGainDataProvider.AreMaxStableGainSpectrumsAvailable &&
                !MaxStableGainDataProvider.IsPhoneRelatedPresetWithNoMic &&
                    !MaxStableGainDataProvider.IsTinnitusEnabledAndMicrophoneOff &&
                    !MaxStableGainDataProvider.IsCrosFittingWithReceiverMicOff)
            {
                SetBarsAndMSGDirectionalityModeFromListOfCandidates(MaxStableGainDataProvider.GetPossibleMaxStableGainDirectionalityModes(), presetIndexChanging);
            }
        }

        private void SetBarsAndMSGDirectionalityModeFromListOfCandidates(IEnumerable<MaxStableGainDirectionality> possibleModes, bool presetIndexChanging)
        {
            // Keeps the current mode when it is still a candidate and both modes are available.
            if (possibleModes.Any(m => m == MaxStableGainDirectionalityMode) && IsDynamic)
            {
                _maxStableGainBars = CreateBars(MaxStableGainDataProvider.GetFeedbackPotentialSpectrumForMode(MaxStableGainDirectionalityMode));
            }
            else
            {
                var maxFeedbackPotentialDirectionalityMode = MaxStableGainDataProvider.GetDirectionalityTypeWithHighestFeedbackPotential();
                var newPeakFeedbackPotentialSpectrum = MaxStableGainDataProvider.GetFeedbackPotentialSpectrumForMode(maxFeedbackPotentialDirectionalityMode);


                // Since && binds tighter than ||, the null check guards only the Any test. The
                // mode switches to the highest-potential one when that spectrum has a value above
                // 0.5, when a preset change is under way, or when the current mode is no longer a
                // candidate. If all values are at or below 0.5, no preset change is under way and
                // the mode is still possible, the current mode stays and its spectrum is used.
                if (newPeakFeedbackPotentialSpectrum != null
                    && newPeakFeedbackPotentialSpectrum.Values.Any(v => v > 0.5)
                    || presetIndexChanging
                    || !possibleModes.Any(m => m == MaxStableGainDirectionalityMode))
                {
                    // The flag is true only while the mode is set, so listeners can tell a
                    // preset-driven change. finally clears it even when the set throws.
                    PresetInitializationInProgress = presetIndexChanging;
                    try
                    {
                        SetMaxStableGainDirectionalityMode(maxFeedbackPotentialDirectionalityMode);
                    }
                    finally
                    {
                        PresetInitializationInProgress = false;
                    }
                }

                _maxStableGainBars = CreateBars(MaxStableGainDataProvider.GetFeedbackPotentialSpectrumForMode(MaxStableGainDirectionalityMode));
            }
        }

        /// <summary>
        /// Frequencies that the spectrum definition has no index for are skipped. Indices become
        /// 1-based so the first bar is centred at 1, inside an axis that starts at 0.
        /// </summary>
        private List<MaxStableGainBar> CreateBars(Spectrum maxStableGainSpectrum)
        {
            List<MaxStableGainBar> maxStableGainBars = new List<MaxStableGainBar>();
            if (maxStableGainSpectrum != null)
            {
                var definition = maxStableGainSpectrum.Definition;
                foreach (var frequency in maxStableGainSpectrum.Keys)
                {
                    var index = definition.GetIndexForFrequencyIfDefined(frequency);
                    if (index.HasValue)
                    {
                        maxStableGainBars.Add(CreateBar(index.Value + 1, frequency, maxStableGainSpectrum[frequency]));
                    }
                }
            }
            return maxStableGainBars;
        }

        private MaxStableGainBar CreateBar(int index, int frequency, double gainMarginValue)
        {
            // Converts Hz to kHz (1500 becomes 1.5) and rounds the margin to whole units away from
            // zero (2.5 becomes 3, -2.5 becomes -3).
            return new MaxStableGainBar(index, Convert.ToDouble(frequency) / 1000f, Math.Round(gainMarginValue, 0, MidpointRounding.AwayFromZero), Side);
        }

        /// <summary>
        /// Grid lines come from the bars if there are any, otherwise from the hearing aid's product
        /// channels, otherwise from the 16 static defaults.
        /// </summary>
        private void UpdateXAxisGridLines()
        {
            var barCount = _maxStableGainBars.Count;
            if (barCount > 0)
            {
                // With 24 or more bars only every second line is labelled. The pre-increment makes
                // the first bar 1, which is unlabelled, and the second 2, which is labelled. Below
                // 24, short-circuit evaluation skips the increment and every line is labelled.
                var showLabel = 0;
                var updatedXAxisGridLines = new List<BarGridLine>();
                foreach (var bar in _maxStableGainBars)
                {
                    updatedXAxisGridLines.Add(new BarGridLine(bar.Index, bar.Frequency,
                        barCount < 24
                            || (++showLabel % 2 == 0)));
                }
                lock (_xAxisCollectionLock)
                {
                    XAxisGridLines.ReplaceContents(updatedXAxisGridLines);
                }
            }
            else if (VirtualHearingAid != null)
            {
                // Uses the same label rule, keyed on channel position, and converts each channel's
                // centre frequency from Hz to kHz.
                var barIndex = 0;
                var barCount2 = VirtualHearingAid.ChannelConfiguration.MecoProductChannels.Count;
                var updatedXAxisGridLines2 = new List<BarGridLine>();
                foreach (IChannel channel in VirtualHearingAid.ChannelConfiguration.MecoProductChannels)
                {
                    barIndex++;
                    updatedXAxisGridLines2.Add(new BarGridLine(barIndex, channel.ModelCenterFrequency / 1000d,
                        barCount2 < 24 || (barIndex % 2 == 0)));
                }
                lock (_xAxisCollectionLock)
                {
                    XAxisGridLines.ReplaceContents(updatedXAxisGridLines2);
                }
            }
            else
            {
                lock (_xAxisCollectionLock)
                {
                    XAxisGridLines.ReplaceContents(_defaultXAxisGridLines);
                }
            }
        }

        private double LargestMaxStableGainValue
        {
            get
            {
                // Compares magnitudes, starting from 0, so an empty list yields 0.
                double largestValue = 0;
                foreach (var bar in _maxStableGainBars)
                {
                    largestValue = Math.Max(largestValue, Math.Abs(bar.Value));
                }

                return largestValue;
            }
        }

        public bool NeedsLargeRangeForYAxis
        {
            get
            {
                bool needsLargeRangeForYAxis = false;
                // The large range is needed when any magnitude exceeds 45, or when there are
                // exactly 16 bars and the first bar's magnitude is over 40. For example, 16 bars
                // with the first at -42 need the large range.
                if (LargestMaxStableGainValue > 45
                    || (_maxStableGainBars.Count == 16
                        && Math.Abs(_maxStableGainBars[0].Value) > 40))
                {
                    needsLargeRangeForYAxis = true;
                }

                return needsLargeRangeForYAxis;
            }
        }

        private void UpdateXAxis()
        {
            var axis = new LinearAxis();
            // The range 0 to count+1 leaves half a slot of room around bar centres 1 to n; 16 grid
            // lines give 0 to 17.
            axis.SetAxisData(0, XAxisGridLines.Count + 1, 0);
            XAxis = axis;
        }

        private void UpdateYAxis(bool useLargeRangeForYAxis)
        {
            var yAxisData = new VerticalAxisData();
            yAxisData.VpRatio = 1.0;

            lock (_yAxisCollectionLock)
            {
                if (useLargeRangeForYAxis)
                {
                    // Min is set above Max in both ranges: the large range is ±100 with lines
                    // every 20, the default is ±50 with lines every 10.
                    yAxisData.Min = 100;
                    yAxisData.Max = -100;
                    YAxisGridLines.ReplaceContents(_largeRangeYAxisGridLines);
                }
                else
                {
                    yAxisData.Min = 50;
                    yAxisData.Max = -50;
                    YAxisGridLines.ReplaceContents(_defaultYAxisGridLines);
                }
            }

            YAxisData = yAxisData;
        }

        /// <summary>
        /// The watermarks follow this graph's activation, so they listen to instrument events only
        /// while the graph is active.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            Watermarks.IsActive = true;
        }

        protected override void SetInactive()
        {
            base.SetInactive();
            Watermarks.IsActive = false;
        }

        public bool AreMSGSpectrumsAvailable
        {
            get
            {
                return MaxStableGainDataProvider.AreMaxStableGainSpectrumsAvailable;
            }
        }

        private MaxStableGainDataProvider MaxStableGainDataProvider
        {
            get
            {
                return FittingInstrument.MaxStableGainDataProvider;
            }
        }

        private IVirtualHearingAid VirtualHearingAid
        {
            get
            {
                return FittingInstrument.VirtualHearingAid;
            }
        }

        /// <summary>
        /// Resolved through Instruments[Side] on every access, so the provider and hearing aid
        /// always come from the current instrument.
        /// </summary>
        private IFittingInstrument FittingInstrument
        {
            get
            {
                return Instruments[Side];
            }
        }

        /// <summary>
        /// The fallback set has 16 slots from 0.2 kHz to 7.5 kHz, all labelled.
        /// </summary>
        private static readonly List<BarGridLine> _defaultXAxisGridLines = new List<BarGridLine>
        {
            new BarGridLine(1, 0.2, true),
            new BarGridLine(2, 0.5, true),
            new BarGridLine(3, 1, true),
            new BarGridLine(4, 1.5, true),
            new BarGridLine(5, 2, true),
            new BarGridLine(6, 2.5, true),
            new BarGridLine(7, 3, true),
            new BarGridLine(8, 3.5, true),
            new BarGridLine(9, 4, true),
            new BarGridLine(10, 4.5, true),
            new BarGridLine(11, 5, true),
            new BarGridLine(12, 5.5, true),
            new BarGridLine(13, 6, true),
            new BarGridLine(14, 6.5, true),
            new BarGridLine(15, 7, true),
            new BarGridLine(16, 7.5, true)
        };

        private static readonly List<double> _defaultYAxisGridLines = new List<double>(
            new List<double>
            {
                50,
                40,
                30,
                20,
                10,
                0,
                -10,
                -20,
                -30,
                -40,
                -50,
            });

        private static readonly List<double> _largeRangeYAxisGridLines = new List<double>()
        {
            100,
            80,
            60,
            40,
            20,
            0,
            -20,
            -40,
            -60,
            -80,
            -100,
        };

        private void UpdatePeakAddedStableGain()
        {
            _peakAddedStableGainValue = -1;
            // The value stays -1 when these conditions fail. Otherwise the candidate modes are
            // built from the current omni and directional flags and passed to the provider.
            if (MaxStableGainDataProvider.IsPresetEnabled
                && MaxStableGainDataProvider.AreMaxStableGainSpectrumsAvailable
                && !MaxStableGainDataProvider.IsPhoneRelatedPresetWithNoMic
                && !MaxStableGainDataProvider.IsTinnitusEnabledAndMicrophoneOff)
            {
                var dataProvider = MaxStableGainDataProvider;
                var possibleDirectionalityModes = new List<MaxStableGainDirectionality>();
                if (IsOmni)
                {
                    possibleDirectionalityModes.Add(MaxStableGainDirectionality.Omni);
                }

                if (IsDirectional)
                {
                    possibleDirectionalityModes.Add(MaxStableGainDirectionality.Directional);
                }
                _peakAddedStableGainValue = dataProvider.GetPeakAddedStableGainForModes(possibleDirectionalityModes);
            }

            if (_peakAddedStableGainValue != -1)
            {
                // The invariant culture keeps a period as the decimal separator whatever the UI
                // culture. The text is the label, the value and the dB unit, separated by spaces.
                PeakAddedStableGain = $"{UITranslator.GetString(ProFitStringKeys.FittingFeedbackCancellerPeakAddedStableGain) + " "}{_peakAddedStableGainValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + " "}{UITranslator.GetString(ProFitStringKeys.CommonUnitsDb)}";
            }
            else
            {
                PeakAddedStableGain = string.Empty;
            }
        }

        public string PeakAddedStableGain
        {
            get => _peakAddedStableGain;
            set => SetProperty(ref _peakAddedStableGain, value);
        }

    }
}
