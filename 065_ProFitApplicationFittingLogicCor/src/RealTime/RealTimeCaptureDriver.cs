/*
 * Captures hearing-aid real-time band levels for one or both sides and packages them as a
 * composite capture, which is handed to CaptureCompleted subscribers. A capture is taken in one of
 * two ways. CaptureSnapshot reads the last data the real-time manager holds. StartCaptureOverTime
 * or StartSpeechMappingCapture subscribes to RealTimeDataAvailable, logs every frame until a
 * DispatcherTimer tick or an EndCaptureOverTime call, and then averages the frames into Y series.
 * _captureMode, _captureOverTimeOn and _realTimeCaptureCompositeData are shared state that gate
 * which calls are allowed. A capture may start only from CaptureMode.None, and completion leaves
 * the mode at Completed. Only a cancel resets it to None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.RealTime;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using Shared.Framework.Components;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using ProFitStringEnums;
using ProFit.Framework.Configuration;

namespace ProFit.Application.FittingLogicCore.RealTime
{
    public class RealTimeCaptureDriver
    {
        /// <summary>
        /// Running arithmetic mean of the values passed to Accumulate. For example, 60 and 70 give
        /// an Average of 65, and an empty accumulator reports 0 instead of dividing by zero.
        /// </summary>
        public class Accumulator
        {
            private int _Count;
            private double _Accumulation;

            public Accumulator()
            {
                _Count = 0;
                _Accumulation = 0;
            }

            public void Accumulate(double value)
            {
                _Count++;
                _Accumulation = _Accumulation + value;
            }

            public void Clear()
            {
                _Count = 0;
                _Accumulation = 0;
            }

            public double Average
            {
                get
                {
                    if (_Count != 0)
                    { return _Accumulation / (double)_Count; }
                    else
                    { return 0; }
                }
            }
        }
        #region Data Members

        public delegate void CaptureCompletedEventHandler(object sender, CaptureCompositeTransactionEventArgs e);

        private enum CaptureMode
        { None, Snapshot, OverTime, Completed }

        /// <summary>
        /// Timer interval in milliseconds used for speech-mapping captures, in place of
        /// CaptureTimeLimit.
        /// </summary>
        private const int SpeechMappingCaptureInterval = 10000; // 10 seconds

        /// <summary>
        /// Backing store for the CaptureCompleted event. Handlers are added and removed through
        /// WeakMulticastDelegate and invoked from FireCaptureCompletedEvent.
        /// </summary>
        private WeakMulticastDelegate<CaptureCompletedEventHandler> _CaptureCompleted;

        private CaptureMode _captureMode;

        private readonly SideHelper _captureSideHelper;

        private readonly int _memoryIndex;

        private readonly RealTimeDataType _displayMode;

        private readonly RealTimeCaptureConditions _captureConditions;

        /// <summary>
        /// Default length of a normal over-time capture. It is read through CaptureTimeLimit when
        /// StartCaptureOverTime builds the timer.
        /// </summary>
        private TimeSpan m_captureTimeLimit = TimeSpan.FromSeconds(10);

        /// <summary>
        /// True only while over-time frames are being collected. Together with _captureMode it
        /// makes late data events and repeated end calls do nothing.
        /// </summary>
        private bool _captureOverTimeOn;

        private readonly IRealTimeManager _realTimeManager;

        private readonly FittingDataManager _fittingDataManager;

        private RealTimeCaptureCompositeData _realTimeCaptureCompositeData;

        /// <summary>
        /// Static, so each new normal capture from any driver instance takes the next color
        /// description from one shared picker.
        /// </summary>
        private static readonly RealTimeCaptureColorPicker _colorPicker = new RealTimeCaptureColorPicker();

        private System.Windows.Threading.DispatcherTimer _stopCaptureTimer;

        /// <summary>
        /// Twelve zero levels stored as the Y series of a snapshot when a side has no real-time
        /// data or no live instrument.
        /// </summary>
        private readonly double[] _EmptyDataPoints = new double[12];

        private readonly IPair<UIRealTimeCapturePoints> _uIRealTimeCapturePoints;

        private readonly System.Drawing.Color SpeechMappingCaptureColor = System.Drawing.Color.Lime;

        /// <summary>
        /// Per-side running arithmetic mean of the input level in dB SPL, which becomes
        /// AverageInputLevelInDbSpl at the end of an over-time capture.
        /// </summary>
        private readonly IPair<Accumulator> _cumulativeInputLevelInDbSpl;

        /// <summary>
        /// Per-side list of every input level received, kept so GetStatisticalAverageInputLevel can
        /// average them in the linear domain.
        /// </summary>
        private readonly IPair<List<double>> _allInputLevelInDbSpl;
        #endregion Data Members

        #region Constructor / Destructor
        /// <summary>
        /// Rejects any side other than Left, Right or Binaural. It creates per-side capture-point,
        /// accumulator and level-list pairs that are indexed by Side throughout the class.
        /// </summary>
        public RealTimeCaptureDriver(IRealTimeManager realTimeManager, FittingDataManager fittingDataManager,
            FittingSide captureSide, int memoryIndex, RealTimeDataType displayMode, RealTimeCaptureConditions captureConditions)
        {
            if (captureSide != FittingSide.Right &&
                captureSide != FittingSide.Binaural &&
                captureSide != FittingSide.Left)
            { throw new ArgumentException("Invalid side specified", "captureSide"); }

            _realTimeManager = realTimeManager;
            _fittingDataManager = fittingDataManager;
            _captureSideHelper = new SideHelper(captureSide);
            _memoryIndex = memoryIndex;
            _captureMode = CaptureMode.None;
            _displayMode = displayMode;
            _captureConditions = captureConditions;

            _uIRealTimeCapturePoints = new Pair<UIRealTimeCapturePoints>(new UIRealTimeCapturePoints(Side.Left), new UIRealTimeCapturePoints(Side.Right));
            _cumulativeInputLevelInDbSpl = new Pair<Accumulator>(new Accumulator(),new Accumulator());
            _allInputLevelInDbSpl = new Pair<List<double>>(new List<double>(20), new List<double>(20));
        }
        #endregion Constructor / Destructor

        #region Public Methods

        /// <summary>
        /// Builds the composite for a normal capture. Every side it fills shares one new Guid, one
        /// timestamp and the next picker color, and a side that is not captured stays null.
        /// </summary>
        private RealTimeCaptureCompositeData CreateRealTimeCaptureCompositeData(int memoryIndex)
        {
            RealTimeCaptureData dataLeft = null;
            RealTimeCaptureData dataRight = null;
            ColorDescription colorDescription = _colorPicker.NextColorDescription;
            Guid id = Guid.NewGuid();
            DateTime timeStamp = DateTime.Now;

            IVirtualHearingAid vhaRight = _fittingDataManager.Instruments.Right.VirtualHearingAid;
            IVirtualHearingAid vhaLeft = _fittingDataManager.Instruments.Left.VirtualHearingAid;

            // Associate the data captured for each side...
            switch (_captureSideHelper.Side)
            {
                case FittingSide.Left:
                    dataLeft = CreateRealTimeCaptureData(id, timeStamp, vhaRight, memoryIndex,
                        colorDescription, CaptureType.NormalCapture);
                    break;
                case FittingSide.Right:
                    dataRight = CreateRealTimeCaptureData(id, timeStamp, vhaLeft, memoryIndex,
                        colorDescription, CaptureType.NormalCapture);
                    break;
                case FittingSide.Binaural:
                    dataLeft = CreateRealTimeCaptureData(id, timeStamp, vhaRight, memoryIndex,
                        colorDescription, CaptureType.NormalCapture);
                    dataRight = CreateRealTimeCaptureData(id, timeStamp, vhaLeft, memoryIndex,
                        colorDescription, CaptureType.NormalCapture);
                    break;
            }
            return new RealTimeCaptureCompositeData(dataLeft, dataRight);
        }

        /// <summary>
        /// Same as the normal composite, but each side gets the translated speech-mapping label and
        /// the fixed lime color rather than a picker color and preset label.
        /// </summary>
        private RealTimeCaptureCompositeData CreateRealTimeSpeechMappingCaptureCompositeData()
        {
            RealTimeCaptureData dataLeft = null;
            RealTimeCaptureData dataRight = null;
            Guid id = Guid.NewGuid();
            DateTime timeStamp = DateTime.Now;

            string captureLabel = UITranslator.GetString(ProFitStringKeys.RealTimeCaptureWindowSpeechMappingCaptureLabel);

            // Associate the data captured for each side...
            switch (_captureSideHelper.Side)
            {
                case FittingSide.Left:
                    dataLeft = CreateRealTimeCaptureData(id, timeStamp, captureLabel,
                        SpeechMappingCaptureColor, CaptureType.SpeechMappingCapture);
                    break;
                case FittingSide.Right:
                    dataRight = CreateRealTimeCaptureData(id, timeStamp, captureLabel,
                        SpeechMappingCaptureColor, CaptureType.SpeechMappingCapture);
                    break;
                case FittingSide.Binaural:
                    dataLeft = CreateRealTimeCaptureData(id, timeStamp, captureLabel,
                        SpeechMappingCaptureColor, CaptureType.SpeechMappingCapture);
                    dataRight = CreateRealTimeCaptureData(id, timeStamp, captureLabel,
                        SpeechMappingCaptureColor, CaptureType.SpeechMappingCapture);
                    break;
            }
            return new RealTimeCaptureCompositeData(dataLeft, dataRight);
        }

        /// <summary>
        /// Derives the display label from the preset. It uses the phone text for an auto-streaming
        /// preset, the custom-programming text for a custom preset, and otherwise the one-based
        /// preset number. For example, a color name of Red and preset index 0 captured at 14:05:09
        /// give the label "Red(1) 14:05:09".
        /// </summary>
        private RealTimeCaptureData CreateRealTimeCaptureData(Guid id,
            DateTime timeStamp, IVirtualHearingAid vha, int presetIndex, ColorDescription colorDescription, CaptureType captureType)
        {
            string presetLabel;
            if (PresetUtils.IsAutoStreamingPreset(vha, presetIndex))
            { presetLabel = UITranslator.GetString(ProFitStringKeys.GenericPhoneNoQuotes); }
            else if (PresetUtils.IsCustomPreset(vha, presetIndex))
            { presetLabel = UITranslator.GetString(ProFitStringKeys.CustomProgrammingMenuHeading); }
            else
            { presetLabel = (presetIndex + 1).ToString(CultureInfo.CurrentCulture); }

            string label = String.Format(CultureInfo.CurrentCulture, "{0}({1}) {2}",
                    colorDescription.ColorName, presetLabel, timeStamp.ToString("T", System.Globalization.DateTimeFormatInfo.InvariantInfo));

            return CreateRealTimeCaptureData(id, timeStamp, label, colorDescription.Color, captureType);
        }

        /// <summary>
        /// Final factory for both capture kinds. The result is always created visible and tagged
        /// with the driver's display mode.
        /// </summary>
        private RealTimeCaptureData CreateRealTimeCaptureData(Guid id, DateTime timeStamp, string label, System.Drawing.Color color, CaptureType captureType)
        {
            return new RealTimeCaptureData(id, timeStamp, color, _displayMode, captureType)
            {
                Visible = true,
                Label = label
            };
        }

        /// <summary>
        /// Returns a list whose first element is the series to plot and, for InputAndGain only, a
        /// second element holding the estimated input levels. When data or its BandLevels is null,
        /// the list holds one null element, which callers test for.
        /// </summary>
        private List<double[]> GetRealTimeData(IRealTimeDataAcousticView data)
        {
            double[] adHocData = null;
            double[] inputData = null;
            if (data != null && data.BandLevels != null)
            {
                adHocData = new double[data.BandLevels.Count];

                var inputBandsLevels = data.EstimatedInputLevel.OfType<double>().ToArray();
                var outputBandLevels = data.BandLevels.OfType<double>().ToArray();

                // Adding handeling for display Mode InputAndGain. Here show add dB both levels for gain
                switch (_displayMode)
                {
                    case RealTimeDataType.Input:
                        adHocData = inputBandsLevels;
                        break;
                    case RealTimeDataType.Output:
                        adHocData = outputBandLevels;
                        break;
                    case RealTimeDataType.InputAndGain:
                        adHocData = outputBandLevels;
                        inputData = inputBandsLevels;
                        break;
                }
            }
            var realTimeData = new List<double[]>() { adHocData };
            if (inputData != null) { realTimeData.Add(inputData); }

            return realTimeData;
        }

        /// <summary>
        /// Any side other than Left maps to the right data. The composite must already exist, so
        /// this is valid only after a capture has started.
        /// </summary>
        public RealTimeCaptureData GetRealTimeCaptureData(Side side)
        {
            if (side != Side.Left)
                return _realTimeCaptureCompositeData.RightData;
            return _realTimeCaptureCompositeData.LeftData;
        }

        /// <summary>
        /// X values are the display center frequencies of the real-time channels. With frequency
        /// translation enabled, channels flagged IgnoredDuringFrequencyLowering are dropped, so the
        /// X array can be shorter than the Y arrays, which callers then trim with Take.
        /// </summary>
        private double[] GetXDataPointsForCaptureData(IFittingInstrument fi)
        {
            double[] result;
            if (IsFTEnabled(fi))
            {
                result = fi.VirtualHearingAid.ChannelConfiguration.RealTimeDataChannels.Where(band => band.IgnoredDuringFrequencyLowering == false)                    
                    .Select(band => (double)band.DisplayCenterFrequency).ToArray();
            }
            else
            {
                result = fi.VirtualHearingAid.ChannelConfiguration.RealTimeDataChannels.Select(band => (double)band.DisplayCenterFrequency).ToArray();
            }
            return result;
        }

        /// <summary>
        /// Reads the frequency-translation switch for the instrument's current preset. If the
        /// hearing aid, the feature or the setting is null, the null-conditional chain yields null,
        /// and GetValueOrDefault turns that into false.
        /// </summary>
        private bool IsFTEnabled(IFittingInstrument fi)
        {
            return (((IVirtualHearingAid)fi.VirtualHearingAid)?.GetComponent<IFrequencyTranslationFeature>()?.FeaturePresets[fi.CurrentPresetIndex]
                      .IsFrequencyTranslationEnabled?.Position).GetValueOrDefault();
        }

        /// <summary>
        /// Takes one reading per side from the manager's last data and completes at once. Because
        /// completion sets the mode to Completed, a later capture call on this instance throws.
        /// </summary>
        public void CaptureSnapshot()
        {
            if (_captureMode != CaptureMode.None) { throw new InvalidOperationException("Capture already in progress"); }
            _captureMode = CaptureMode.Snapshot;
            _realTimeCaptureCompositeData = CreateRealTimeCaptureCompositeData(_memoryIndex);

            foreach (Side side in _captureSideHelper.SingleDormerex2SideIterator)
            {
                IFittingInstrument instrument = _fittingDataManager.Instruments[side];

                RealTimeCaptureData data = GetRealTimeCaptureData(side);
                data.XDataPoints = GetXDataPointsForCaptureData(instrument);
                IRealTimeDataAcousticView realTimeData = _realTimeManager.GetLastReadDataPoints(side);

                List<double[]> yData = GetRealTimeData(realTimeData);

                // A side with no band data or no live instrument gets the zero series and an input
                // level of 0 instead of stale values.
                if (yData[0] == null || !instrument.CanCommunicateWithLiveInstrument)
                {
                    data.AddYDataPoints(new RealTimeCaptureYDataPoints(_EmptyDataPoints));
                    data.AverageInputLevelInDbSpl = 0;
                }
                else
                {
                    // Trims the Y series to the X length so both arrays line up when frequency
                    // translation removed channels.
                    data.AddYDataPoints(new RealTimeCaptureYDataPoints(yData[0].Take(data.XDataPoints.Length).ToArray()));
                    data.AverageInputLevelInDbSpl = realTimeData.InputLevelInDbSpl;
                }
                // A second series is present only in InputAndGain mode and holds the input levels
                // behind the output series.
                if (yData.Count == 2)
                {
                    data.AddYDataPoints(new RealTimeCaptureYDataPoints(yData[1].Take(data.XDataPoints.Length).ToArray()));
                }
            }
            FireCaptureCompletedEvent();
        }

        public void StartCaptureOverTime()
        {
            // Uses the property's current CaptureTimeLimit in milliseconds. With the default of 10
            // seconds, that is 10000.
            StartCaptureOverTime(CreateRealTimeCaptureCompositeData(_memoryIndex), (int)CaptureTimeLimit.TotalMilliseconds);
        }

        public void StartSpeechMappingCapture()
        {
            StartCaptureOverTime(CreateRealTimeSpeechMappingCaptureCompositeData(), SpeechMappingCaptureInterval);
        }

        /// <summary>
        /// Unsubscribes and resets the mode to None without raising CaptureCompleted, so this
        /// instance can start another capture.
        /// </summary>
        public void CancelSpeechMappingCapture()
        {
            EndCaptureOverTime(true);
        }

        /// <summary>
        /// Resets each captured side's logged points, accumulator and level list before
        /// subscribing, so earlier frames never mix into this capture.
        /// </summary>
        private void StartCaptureOverTime(RealTimeCaptureCompositeData compositeData, int captureInterval)
        {
            if (_captureMode != CaptureMode.None) { throw new InvalidOperationException("Capture already in progress"); }
            _captureMode = CaptureMode.OverTime;
            _realTimeCaptureCompositeData = compositeData;

            foreach (Side side in _captureSideHelper.SingleDormerex2SideIterator)
            {
                // Starts from all channel frequencies. EndCaptureOverTime replaces these with the
                // frequency-translation-aware set before the Y series are added.
                GetRealTimeCaptureData(side).XDataPoints = _fittingDataManager.Instruments[side].VirtualHearingAid.ChannelConfiguration.RealTimeDataChannels.Select(band => (double)band.DisplayCenterFrequency).ToArray();
                _uIRealTimeCapturePoints[side].Clear();

                _cumulativeInputLevelInDbSpl[side].Clear();
                _allInputLevelInDbSpl[side].Clear();
            }

            _captureOverTimeOn = true;

            _realTimeManager.RealTimeDataAvailable += RealTimeDataAvailable;

            // The interval is set only when the timer is first created. Later starts reuse the
            // existing timer and its interval.
            if (_stopCaptureTimer == null)
            {
                _stopCaptureTimer = new System.Windows.Threading.DispatcherTimer();
                _stopCaptureTimer.Interval = TimeSpan.FromMilliseconds(captureInterval);
            }
            // The Tick handler is attached on every start and detached in EndCaptureOverTime,
            // which keeps one handler per active capture.
            _stopCaptureTimer.Tick += StopCaptureTimerCallback;
            _stopCaptureTimer.Start();
        }

        public void EndCaptureOverTime()
        {
            EndCaptureOverTime(false);
        }

        /// <summary>
        /// Always stops the timer and detaches both handlers first, so a timer tick and a manual
        /// end cannot both process the data. After cancel, or when no over-time capture is running,
        /// it returns without building results or raising the event.
        /// </summary>
        private void EndCaptureOverTime(bool cancelled)
        {
            if (_stopCaptureTimer != null)
            {
                _stopCaptureTimer.Stop();
                _stopCaptureTimer.Tick -= StopCaptureTimerCallback;
            }

            _realTimeManager.RealTimeDataAvailable -= RealTimeDataAvailable;
            
            if (cancelled)
            {
                _captureOverTimeOn = false;
                _captureMode = CaptureMode.None;
                return;
            }

            if (!_captureOverTimeOn || _captureMode != CaptureMode.OverTime) { return; }

            foreach (Side side in _captureSideHelper.SingleDormerex2SideIterator)
            {
                RealTimeCaptureData data = GetRealTimeCaptureData(side);
                IFittingInstrument instrument = _fittingDataManager.Instruments[side];
                data.XDataPoints = GetXDataPointsForCaptureData(instrument);
                bool isFTEnabled = IsFTEnabled(instrument);

                // AverageInputLevelInDbSpl is the plain mean of the dB values.
                // StatisticalAverageInputLevelInDbSpl averages the same values as linear
                // amplitudes, so the two can differ.
                data.AverageInputLevelInDbSpl = _cumulativeInputLevelInDbSpl[side].Average;
                data.StatisticalAverageInputLevelInDbSpl = GetStatisticalAverageInputLevel(side);

                // If display Mode InputAndGain (from RealTimeSettings), Input and output will be displayed simultaneously
                RealTimeDataType displayMode = _displayMode == RealTimeDataType.InputAndGain ? RealTimeDataType.Output : _displayMode;
                // In InputAndGain mode the first series added is the output one, mirroring the
                // order used by a snapshot.
                if (_uIRealTimeCapturePoints[side].HasCapturedPoints(displayMode))
                {
                    RealTimeCaptureYDataPoints captureYData = CalculateAverageYDataPoints(side, displayMode, _uIRealTimeCapturePoints[side]);
                    // With frequency translation on, the average, minimum and maximum arrays are
                    // each cut to the reduced X length.
                    if (isFTEnabled)
                    {
                        var average = captureYData.YAveragePoints.Take(data.XDataPoints.Length).ToArray();
                        var minimum = captureYData.YMinimumPoints.Take(data.XDataPoints.Length).ToArray();
                        var maximum = captureYData.YMaximumPoints.Take(data.XDataPoints.Length).ToArray();
                        captureYData = new RealTimeCaptureYDataPoints(average, minimum, maximum);
                    }

                    data.AddYDataPoints(captureYData);
                }
                // In case the displayMode is InputAndGain and a complete RT Data has been captured, add the input measurment in the capture
                if (_displayMode == RealTimeDataType.InputAndGain && _uIRealTimeCapturePoints[side].HasCapturedPoints(RealTimeDataType.Input))
                {
                    RealTimeCaptureYDataPoints captureYData = CalculateAverageYDataPoints(side, RealTimeDataType.Input, _uIRealTimeCapturePoints[side]);
                    if (isFTEnabled)
                    {
                        var average = captureYData.YAveragePoints.Take(data.XDataPoints.Length).ToArray();
                        var minimum = captureYData.YMinimumPoints.Take(data.XDataPoints.Length).ToArray();
                        var maximum = captureYData.YMaximumPoints.Take(data.XDataPoints.Length).ToArray();
                        captureYData = new RealTimeCaptureYDataPoints(average, minimum, maximum);
                    }

                    data.AddYDataPoints(captureYData);
                }
            }

            _captureOverTimeOn = false;

            FireCaptureCompletedEvent();
        }

        /// <summary>
        /// Chooses the correction applied to the logged frames. The test-signal correction is used
        /// when an ISTS sound is playing or the speech-mapping wizard is active, and real-time data
        /// is available for the side. Otherwise the standard correction is used. Any exception,
        /// including the one thrown below, yields an empty RealTimeCaptureYDataPoints.
        /// </summary>
        private RealTimeCaptureYDataPoints CalculateAverageYDataPoints(Side side, RealTimeDataType displayMode, UIRealTimeCapturePoints capturePoints)
        {
            try
            {
                var instrument = _fittingDataManager.Instruments[side];
                if ((_captureConditions.IsAnyISTSSoundPlaying || _captureConditions.InSpeechMappingWizard) &&
                    _fittingDataManager.RealTimeManager.IsRealTimeAvailableInCurrentState(SideConversions.ToFittingSide(side)))
                {
                    // If displaying output and a test signal is playing or speech mapping is active, then correct for test signal if RT is available.
                    return capturePoints.CorrectForISTSSignal(displayMode,
                        GetStatisticalAverageInputLevel(side), instrument.VirtualHearingAid, instrument.CurrentPresetIndex,
                        instrument.VirtualHearingAid.ChannelConfiguration.RealTimeDataChannels);
                }

                // Since && binds tighter than ||, this throws for Input when real-time data is
                // unavailable, and for InputAndGain in every case. The catch then returns empty
                // points.
                if (!_fittingDataManager.RealTimeManager.IsRealTimeAvailableInCurrentState(SideConversions.ToFittingSide(side)) &&
                    displayMode == RealTimeDataType.Input || displayMode == RealTimeDataType.InputAndGain)
                    throw new Exception("You should never see this. Input captures not supported for this hearing aid");

                return capturePoints.StandardCorrection(displayMode, instrument.VirtualHearingAid.ChannelConfiguration.RealTimeDataChannels);
            }
            catch
            {
                return new RealTimeCaptureYDataPoints();
            }
        }

        /// <summary>
        /// Runs on the dispatcher thread when the capture interval elapses and ends the capture
        /// normally.
        /// </summary>
        private void StopCaptureTimerCallback(object sender, EventArgs e)
        {
            EndCaptureOverTime();
        }

        /// <summary>
        /// Ignores events unless an over-time capture is active. It logs a frame only when the
        /// event's side is one of the captured sides, feeding both the capture points and the
        /// input-level statistics.
        /// </summary>
        private void RealTimeDataAvailable(object sender, RealTimeDataAvailableEventArgs e)
        {
            if (_captureMode != CaptureMode.OverTime || !_captureOverTimeOn) { return; }
            foreach (Side side in _captureSideHelper.SingleDormerex2SideIterator)
            {
                if (e.Side == side)
                {
                    _uIRealTimeCapturePoints[side].LogRealTimeData(e.RealTimeData);
                    _allInputLevelInDbSpl[side].Add(e.RealTimeData.InputLevelInDbSpl);
                    _cumulativeInputLevelInDbSpl[side].Accumulate(e.RealTimeData.InputLevelInDbSpl);
                }
            }
        }

        /// <summary>
        /// Converts each dB value to linear amplitude with 10^(x/20), takes the mean and converts
        /// back with 20·log10. For example, 60 and 80 dB give amplitudes 1000 and 10000 with a mean
        /// of 5500, which returns about 74.8 dB rather than 70. With no logged values, 0/0 makes
        /// the result NaN.
        /// </summary>
        public double GetStatisticalAverageInputLevel(Side side)
        {
            int count = _allInputLevelInDbSpl[side].Count;
            double sum = 0;
            foreach (double x in _allInputLevelInDbSpl[side]) { sum = sum + Math.Pow(10, x / 20); }
            double avg = sum / count;
            return 20 * Math.Log10(avg);
        }

        /// <summary>
        /// The mode is set to Completed before handlers run, so a handler that calls
        /// CaptureSnapshot or StartCaptureOverTime on this instance gets an
        /// InvalidOperationException.
        /// </summary>
        private void FireCaptureCompletedEvent()
        {
            _captureMode = CaptureMode.Completed;
            _CaptureCompleted?.Invoke(this, new CaptureCompositeTransactionEventArgs(_realTimeCaptureCompositeData));
        }
        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Read only when StartCaptureOverTime starts a normal capture. Changing it affects the
        /// timer only if the timer has not been created yet.
        /// </summary>
        public TimeSpan CaptureTimeLimit
        {
            get { return m_captureTimeLimit; }
            set { m_captureTimeLimit = value; }
        }

        /// <summary>
        /// Returns the Guid shared by both sides of the current composite. It is valid only after a
        /// capture has created one.
        /// </summary>
        public Guid CaptureID
        {
            get { return _realTimeCaptureCompositeData.ID; }
        }

        /// <summary>
        /// Returns the timestamp taken when the current composite was created, not when the capture
        /// ended.
        /// </summary>
        public DateTime CaptureTime
        {
            get { return _realTimeCaptureCompositeData.TimeStamp; }
        }
        #endregion Public Properties

        #region Events

        /// <summary>
        /// Add and remove go through WeakMulticastDelegate on _CaptureCompleted. Handlers receive
        /// the composite from the most recent capture.
        /// </summary>
        [WeakEvent("_CaptureCompleted")]
        public event CaptureCompletedEventHandler CaptureCompleted
        {
            add { WeakMulticastDelegate<CaptureCompletedEventHandler>.Add(ref _CaptureCompleted, value); }
            remove { WeakMulticastDelegate<CaptureCompletedEventHandler>.Remove(ref _CaptureCompleted, value); }
        }
        #endregion Events
    }
}
