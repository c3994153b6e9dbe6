/*
 * Drives the verify-comfort graph for one fitting side through two curve view models: a soft curve
 * at input level 50 and a max-output curve at input level 90. SetupAdjustableFrequencies maps each
 * grab handle to its firmware channels, and the curves reach that map through delegates to fetch
 * gain adjustments from the Meco feature's current preset. Curve points come from the model's
 * loudness spectrums, but only while a graphical adjustments service is attached. For tone
 * playback, GetVerifyComfortFrequenciesAndLevelsToPlay must run first, because it sets
 * CurvePlayingTones, which the OnStarting/OnFinished callbacks require. SetActive and SetInactive
 * add and remove the same event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Input;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Meco;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.FittingAdjustments;
using ProFit.Framework.Components;
using ProFit.Framework.Utils;
using PRINOZO.Common.EAModel;
using Zenrovio.Shared.Framework.MVVM;


namespace ProFit.Application.FittingViews.FittingGraphs
{
    /// <summary>
    /// NonShared creation means MEF builds a separate instance for each import, so each side gets
    /// its own view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class VerifyComfortGraphsViewModel : BinauralFittingViewModel, IPartImportsSatisfiedNotification
    {
        private FittingGraphViewModel _fittingGraphViewModel;
        private readonly DelegateCommand _vcScrollCommand;
        private double _vcScrollOffset;

        /// <summary>
        /// Checked in OnFinishedTones: when false for this side, the side is unmuted and the flag
        /// goes back to true.
        /// </summary>
        public bool MutedOnSweepStart { get; set; } = true;
        /// <summary>
        /// Holds the adjustment pairs last returned to a curve, so the next request can dispose
        /// them before building new ones.
        /// </summary>
        List<KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>> _upDownAdjustments;
        /// <summary>
        /// Keys are positions in the verify-comfort channel list, which are the grab-handle
        /// indices. Values are the firmware channel indices behind each handle.
        /// SetupAdjustableFrequencies replaces the whole instance rather than clearing it.
        /// </summary>
        public SortedList<int, int[]> VerifyComfortIndexToChannelIndicesMapping = new SortedList<int, int[]>();

        /// <summary>
        /// Captured from the mute manager in SetActive and restored in OnFinishedTones after a
        /// sweep.
        /// </summary>
        public bool MuteEnabledOnSweepStart { get; set; } = true;

        [ImportingConstructor]
        public VerifyComfortGraphsViewModel(IFittingViewModelContext vmContext)
            : base(vmContext)
        {
            // The command parameter must be a boxed double, or the cast throws. The offset is
            // copied to the other side's verify-comfort view model so both graphs scroll together.
            _vcScrollCommand = new DelegateCommand(o =>
            {
                VCScrollOffset = (double)o;
                if (FittingGraphViewModel.OtherGraphViewModel != null)
                    FittingGraphViewModel.OtherGraphViewModel.VerifyComfort.VCScrollOffset = VCScrollOffset;
            });
        }

        [Import]
        public FittingSide Side { get; set; }


        [Import]
        public VerifyComfortCurveViewModel FiftyCurve { get; set; }

        [Import]
        public VerifyComfortCurveViewModel NinetyCurve { get; set; }

        /// <summary>
        /// The setter pushes the graph to both curves, so FiftyCurve and NinetyCurve must already
        /// be imported when it is assigned.
        /// </summary>
        public FittingGraphViewModel FittingGraphViewModel
        {
            get { return _fittingGraphViewModel; }
            set
            {
                _fittingGraphViewModel = value;
                FiftyCurve.FittingGraphViewModel = value;
                NinetyCurve.FittingGraphViewModel = value;
            }
        }

        /// <summary>
        /// Called by MEF when both imports are satisfied
        /// </summary>
        public void OnImportsSatisfied()
        {
            // The curves are initialized before the frequencies are set up. If
            // FittingGraphViewModel is still null at this point, SetupAdjustableFrequencies yields
            // no adjustable frequencies but still builds the channel mapping.
            FiftyCurve.Initialize(CurveInputLevel.Soft);
            NinetyCurve.Initialize(CurveInputLevel.MaxOutput);

            SetupAdjustableFrequencies();

            // These delegates let each curve look up the adjustments and channels behind its grab
            // handles through this class's mapping and current preset.
            ForEachCurveViewModel(curve =>
            {
                curve.GetMinMaxAdjustmentOnCurrentMemory = GetMinMaxAdjustmentOnCurrentMemory;
                curve.GetUpDownAdjustmentsOnCurrentMemoryVerifyComfort = GetUpDownAdjustmentsOnCurrentMemory;
                curve.GetChannelIndicesFromGrabHandleIndices = GetChannelIndicesFromGrabHandleIndices;
            });

            // These values match the input levels that GetVerifyComfortFrequenciesAndLevelsToPlay
            // reports for the two curves.
            FiftyCurve.ModelInputLevel = 50;
            NinetyCurve.ModelInputLevel = 90;
        }

        /// <summary>
        /// Frequencies are recomputed for the new instrument. Clearing the selection is queued on
        /// the dispatcher, so it runs after the current work completes.
        /// </summary>
        protected override void OnSideChanged(EventArgs e)
        {
            base.OnSideChanged(e);
            SetupAdjustableFrequencies();
            ClearAllSelectedIndices(true);
        }

        /// <summary>
        /// Returns an empty list when there is no virtual hearing aid. For open ear, only channels
        /// at or above 1000 Hz are kept, so grab-handle indices then count from the first such
        /// channel.
        /// </summary>
        private IReadOnlyList<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel> GetVerifyComfortChannels()
        {
            if (FittingInstrument.VirtualHearingAid == null)
            {
                return new List<PRINOZO.TeldeLia.Definition.ProductStructures.IProductChannel>();
            }

            if (FittingInstrument.AcousticOptionSideManager.IsOpenEar)
            {
                //This is DX open ear scenario- remove 250Hz channel since the valley method sends the domes up which removes
                //all energy at that frequency.
                return FittingInstrument.VirtualHearingAid.ChannelConfiguration.VerifyComfortProductChannels
                    .Where(x => x.DisplayCenterFrequency >= 1000).ToList();
            }
            return FittingInstrument.VirtualHearingAid.ChannelConfiguration.VerifyComfortProductChannels;
        }

        /// <summary>
        /// Example: channels at 500, 1000 and 2000 Hz, with translation enabled at threshold 1500,
        /// give adjustable frequencies [500, 1000] and mapping keys 0, 1 and 2. Both curves receive
        /// the same list instance.
        /// </summary>
        internal void SetupAdjustableFrequencies()
        {
            var adjustableFrequencies = new List<int>();
            VerifyComfortIndexToChannelIndicesMapping = new SortedList<int, int[]>();

            var verifyComfortChannels = GetVerifyComfortChannels();
            for (int i = 0; i < verifyComfortChannels.Count; i++)
            {
                var channel = verifyComfortChannels[i];
                var freq = channel.DisplayCenterFrequency;

                // Without a graph view model no frequency counts as adjustable, but the mapping is
                // still filled for every channel.
                if (FittingGraphViewModel != null && IsFrequencyAdjustable(freq))
                {
                    adjustableFrequencies.Add(freq);
                }

                VerifyComfortIndexToChannelIndicesMapping.Add(i, channel.FirmwareChannelIndexes.ToArray());
            }
            ForEachCurveViewModel(curve => curve.AdjustableFrequencies = adjustableFrequencies);
        }

        /// <summary>
        /// A frequency is adjustable when translation is off, or when it lies strictly below the
        /// threshold; a frequency equal to the threshold is excluded.
        /// </summary>
        private bool IsFrequencyAdjustable(int frequency)
        {
            return !FittingGraphViewModel.FrequencyTranslationCurves.IsFrequencyTranslationEnabled ||
                    frequency < FittingGraphViewModel.FrequencyTranslationCurves.FrequencyTranslationThreshold;
        }

        /// <summary>
        /// Any other level, such as MAPoint, returns null.
        /// </summary>
        public CurveViewModel GetCurveViewModel(CurveInputLevel lvl)
        {
            switch (lvl)
            {
                case CurveInputLevel.Soft:
                    return FiftyCurve;

                case CurveInputLevel.MaxOutput:
                    return NinetyCurve;
            }

            return null;
        }

        /// <summary>
        /// A null action is ignored; otherwise the soft curve is handled before the max-output
        /// curve.
        /// </summary>
        public void ForEachCurveViewModel(Action<VerifyComfortCurveViewModel> action)
        {
            if (action == null)
            {
                return;
            }

            action(FiftyCurve);
            action(NinetyCurve);
        }

        /// <summary>
        /// Re-read on every access, so it follows the current Side.
        /// </summary>
        private IFittingInstrument FittingInstrument => Instruments[Side];

        /// <summary>
        /// Points are refreshed right away, and the current mute setting is saved for restoring
        /// when a sweep finishes. Each preset's translation switch is watched so adjustable
        /// frequencies follow it.
        /// </summary>
        protected override void SetActive()
        {
            base.SetActive();
            FittingInstrument.FittingDataChanged += FittingInstrument_FittingDataChanged;
            RefreshPoints();
            MuteEnabledOnSweepStart = FittingInstrument.MuteSideManager.MuteEnabled;
            var frequencyTranslationFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IFrequencyTranslationFeature>();
            if (frequencyTranslationFeature != null)
            {
                foreach (var preset in frequencyTranslationFeature.FeaturePresets)
                {
                    if (preset.IsFrequencyTranslationEnabled != null)
                    {
                        preset.IsFrequencyTranslationEnabled.PositionChanged += IsFrequencyTranslationEnabled_PositionChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Toggling frequency translation in any preset can change which frequencies fall below the
        /// threshold.
        /// </summary>
        private void IsFrequencyTranslationEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            SetupAdjustableFrequencies();
        }

        /// <summary>
        /// Removes exactly the handlers SetActive added, then lets the base class deactivate.
        /// </summary>
        protected override void SetInactive()
        {
            FittingInstrument.FittingDataChanged -= FittingInstrument_FittingDataChanged;
            var frequencyTranslationFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IFrequencyTranslationFeature>();
            if (frequencyTranslationFeature != null)
            {
                foreach (var preset in frequencyTranslationFeature.FeaturePresets)
                {
                    if (preset.IsFrequencyTranslationEnabled != null)
                    {
                        preset.IsFrequencyTranslationEnabled.PositionChanged -= IsFrequencyTranslationEnabled_PositionChanged;
                    }
                }
            }
            base.SetInactive();
        }

        /// <summary>
        /// Points refresh on a preset change when a hearing aid exists, or on a model change only
        /// while the verify-comfort graph is displayed. If both conditions hold, the refresh runs
        /// twice.
        /// </summary>
        private void FittingInstrument_FittingDataChanged(object sender, FittingDataChangedEventArgs e)
        {
            if (e.CurrentPresetChanged && FittingInstrument.VirtualHearingAid != null)
            {
                RefreshPoints();
            }
            if (e.ModelChanged && FittingGraphViewModel != null
                && FittingGraphViewModel.CurrentGraphTypeProvider.GetCurrentlyDisplayedGraphType() == FittingGraphType.VerifyComfort)
            {
                RefreshPoints();
            }
        }

        public void GraphVisibilityChanged()
        {
            RefreshPoints();
        }

        /// <summary>
        /// If the model returns no spectrums, the curves keep their previous points. The min/max
        /// regions are recomputed only after both curves have new points.
        /// </summary>
        private void RefreshPoints()
        {
            if (FiftyCurve.WpfGraphicalAdjustmentsService != null) // it means the tab containing vc curve  is the active tab
            {
                var verifyLoudnessSpectrums = FittingInstrument.GetModelCurves<VerifyLoudnessSpectrums>(FittingInstrument.CurrentPresetIndex.ToMecoModelInputSource(), false);
                if (verifyLoudnessSpectrums == null)
                {
                    return;
                }
                FiftyCurve.Curve = verifyLoudnessSpectrums.FiftySpectrum.ToSortedList();
                NinetyCurve.Curve = verifyLoudnessSpectrums.NinetySpectrum.ToSortedList();
                ForEachCurveViewModel(m => m.SetMinMaxRegion());
            }
        }

        public ICommand VCScrollCommand => _vcScrollCommand;

        public double VCScrollOffset
        {
            get { return _vcScrollOffset; }
            set { SetProperty(ref _vcScrollOffset, value, "VCScrollOffset"); }
        }

        /// <summary>
        /// Detaching the service makes RefreshPoints do nothing until SetupGraphicalAdjustments is
        /// called again.
        /// </summary>
        public void ClearGraphicalAdjustments()
        {
            Cleanup();
        }

        /// <summary>
        /// The service is attached before RefreshPoints, because RefreshPoints only runs while the
        /// soft curve has a service.
        /// </summary>
        public void SetupGraphicalAdjustments(IWpfGraphicalAdjustmentsMediatorService service)
        {
            Cleanup();
            ForEachCurveViewModel(curve => curve.WpfGraphicalAdjustmentsService = service);
            SetupAdjustableFrequencies();
            RefreshPoints();
        }

        private void Cleanup()
        {
            ForEachCurveViewModel(curve => curve.WpfGraphicalAdjustmentsService = null);
        }

        /// <summary>
        /// Gives both curves the same audiometer manager; ClearAudiometerManager removes it from
        /// both.
        /// </summary>
        public void SetupAudiometerManager(IAudiometerManager audiometerMgr)
        {
            ForEachCurveViewModel(curve => curve.AudiometerManager = audiometerMgr);
        }

        public void ClearAudiometerManager()
        {
            ForEachCurveViewModel(curve => curve.AudiometerManager = null);
        }

        /// <summary>
        /// Example: handle 1 mapped to channels [2, 3] at Soft yields proxies for GainSoft[2] and
        /// GainSoft[3]. Levels other than Soft and MaxOutput add nothing. A handle index missing
        /// from the mapping throws KeyNotFoundException.
        /// </summary>
        private List<IMinMaxMeasurableAdjustment> GetMinMaxAdjustmentOnCurrentMemory(CurveInputLevel cil, List<int> indices)
        {
            var minMaxMeasurableAdjustments = new List<IMinMaxMeasurableAdjustment>();
            var mecoFeature = FittingInstrument.VirtualHearingAid?.GetComponent<IMecoFeature>();
            if (mecoFeature != null)
            {
                var preset = mecoFeature.FeaturePresets[FittingInstrument.CurrentPresetIndex];
                foreach (int grabHandleIndex in indices)
                {
                    foreach (int channelIndex in VerifyComfortIndexToChannelIndicesMapping[grabHandleIndex])
                    {
                        switch (cil)
                        {
                            case CurveInputLevel.Soft:
                                minMaxMeasurableAdjustments.Add(new FittingAdjustmentProxy<int>(preset.GainSoft[channelIndex]));
                                break;

                            case CurveInputLevel.MaxOutput:
                                minMaxMeasurableAdjustments.Add(new FittingAdjustmentProxy<int>(preset.GainLoud[channelIndex]));
                                break;
                        }
                    }
                }
            }
            return minMaxMeasurableAdjustments;
        }

        /// <summary>
        /// Flattens the firmware channels of each handle in order, keeping duplicates.
        /// </summary>
        private List<int> GetChannelIndicesFromGrabHandleIndices(List<int> grabHandleIndices)
        {
            var channelIndices = new List<int>();

            foreach (var grabHandleIndex in grabHandleIndices)
            {
                channelIndices.AddRange(VerifyComfortIndexToChannelIndicesMapping[grabHandleIndex]);
            }

            return channelIndices;
        }

        /// <summary>
        /// The previous pairs are disposed first, so a list returned by an earlier call must no
        /// longer be used. Nothing is added when the current preset is not among the Meco presets
        /// or the level is MAPoint. Soft pairs have a null Value; MaxOutput pairs combine
        /// unconstrained loud gain with max output. The feature comes from the given instrument,
        /// but the preset index comes from this side's instrument.
        /// </summary>
        private List<KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>> GetUpDownAdjustmentsOnCurrentMemory(CurveInputLevel curveInputLevel,
            IFittingInstrument fittingInstrument, List<int> indices)
        {
            DisposeCurrentUpDownAdjustments(_upDownAdjustments);
            _upDownAdjustments = new List<KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>>();
            var mecoFeature = fittingInstrument.VirtualHearingAid?.GetComponent<IMecoFeature>();
            if (mecoFeature != null && mecoFeature.FeaturePresets.PresetIndexes.Contains(FittingInstrument.CurrentPresetIndex))
            {
                var preset = mecoFeature.FeaturePresets[FittingInstrument.CurrentPresetIndex];

                foreach (int grabHandleIndex in indices)
                {
                    if (curveInputLevel == CurveInputLevel.MAPoint)
                        continue;
                    foreach (int channelIndex in VerifyComfortIndexToChannelIndicesMapping[grabHandleIndex])
                    {
                        switch (curveInputLevel)
                        {
                            case CurveInputLevel.Soft:
                                _upDownAdjustments.Add(
                                    new KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>(new NGFineTuningFittingAdjustmentProxy(preset.UnconstrainedGainSoft[channelIndex]), null));
                                break;

                            case CurveInputLevel.MaxOutput:
                                _upDownAdjustments.Add(
                                    new KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>(new NGFineTuningFittingAdjustmentProxy(preset.UnconstrainedGainLoud[channelIndex]),
                                    new NGFineTuningFittingAdjustmentProxy(preset.MaxOutput[channelIndex])));
                                break;
                        }
                    }
                }
            }
            return _upDownAdjustments;
        }

        /// <summary>
        /// Only entries that are NGFineTuningFittingAdjustmentProxy are disposed; null entries are
        /// skipped.
        /// </summary>
        private void DisposeCurrentUpDownAdjustments(List<KeyValuePair<IUpDownAdjustment, IUpDownAdjustment>> adjustmentPairs)
        {
            if (adjustmentPairs != null)
            {
                foreach (var adjustmentPairSet in adjustmentPairs)
                {
                    (adjustmentPairSet.Key as NGFineTuningFittingAdjustmentProxy)?.Dispose();
                    (adjustmentPairSet.Value as NGFineTuningFittingAdjustmentProxy)?.Dispose();
                }
            }
        }

        /// <summary>
        /// The max-output curve is preferred when it has a selection; otherwise the soft curve is
        /// used, and inputLevel reports 90 or 50 to match. With one selected handle, playback walks
        /// from it to the first or last adjustable frequency. Example: frequencies [500, 1000,
        /// 2000, 4000] with index 1 selected play 1000, 2000, 4000 eastward, or 1000, 500 westward.
        /// Each level is read from the curve at that frequency.
        /// </summary>
        public void GetVerifyComfortFrequenciesAndLevelsToPlay(bool isPlayDirectionWest, ref int[] playFrequencies, ref double[] playLevels, out double inputLevel)
        {
            playFrequencies = null;
            playLevels = null;
            CurvePlayingTones = NinetyCurve;
            inputLevel = 90;
            if (CurvePlayingTones.SelectedIndices == null || CurvePlayingTones.SelectedIndices.Count == 0)
            {
                CurvePlayingTones = FiftyCurve;
                inputLevel = 50;
                // When neither curve has a selection, the selection reset runs immediately rather
                // than through the dispatcher.
                if (CurvePlayingTones.SelectedIndices == null || CurvePlayingTones.SelectedIndices.Count == 0)
                {
                    ClearAllSelectedIndices();
                }
            }
            var freqList = CurvePlayingTones.AdjustableFrequencies;
            var currentPlayFreq = new List<int>();
            var currentPlayLvls = new List<double>();

            var direction = isPlayDirectionWest ? -1 : 1;
            var end = isPlayDirectionWest ? freqList[0] : freqList[freqList.Count - 1];
            // When the distance is only one frequency away, we want to play it.  For that reason, we made this special condition.
            if (CurvePlayingTones.SelectedIndices.Count == 1)
            {
                int idx = CurvePlayingTones.SelectedIndices[0];
                while (true)
                {
                    var freq = freqList[idx];
                    currentPlayFreq.Add(freq);
                    currentPlayLvls.Add(CurvePlayingTones.Curve[freq]);
                    if (freq == end)
                    {
                        break;
                    }

                    idx += direction;
                }
            }
            else // Otherwise we are sure the more than two grab handles were selected.
            {
                // With several handles selected, only those frequencies play, in selection order,
                // and the order is reversed when playing west.
                foreach (int index in CurvePlayingTones.SelectedIndices)
                {
                    var freq = freqList[index];
                    currentPlayFreq.Add(freq);
                    currentPlayLvls.Add(CurvePlayingTones.Curve[freq]);
                }
                if (isPlayDirectionWest)
                {
                    currentPlayFreq.Reverse();
                    currentPlayLvls.Reverse();
                }
            }
            playFrequencies = currentPlayFreq.ToArray();
            playLevels = currentPlayLvls.ToArray();
        }

        /// <summary>
        /// Null outside a playback run. The tone callbacks throw InvalidOperationException when it
        /// is null.
        /// </summary>
        internal CurveViewModel CurvePlayingTones { get; set; }

        public void OnStartingTones()
        {
            if (CurvePlayingTones == null)
            {
                throw new InvalidOperationException();
            }
            IsPlayingTone = true;
        }

        /// <summary>
        /// Marks the curve index whose adjustable frequency equals freq. If there is no match the
        /// index stays unchanged; if there are duplicates, the last match wins.
        /// </summary>
        public void OnStartingTone(int freq, double level)
        {
            if (CurvePlayingTones == null)
            {
                throw new InvalidOperationException();
            }
            if (CurvePlayingTones.AdjustableFrequencies != null)
            {
                int index = 0;
                foreach (int f in CurvePlayingTones.AdjustableFrequencies)
                {
                    if (freq == f)
                    {
                        CurvePlayingTones.IsPlayingIndex = index;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Ends the run by clearing the playing index to -1 and releasing CurvePlayingTones. Mute
        /// settings are restored only when the finished side is this view model's side.
        /// </summary>
        public void OnFinishedTones(FittingSide side)
        {
            if (CurvePlayingTones == null)
            {
                throw new InvalidOperationException();
            }
            CurvePlayingTones.IsPlayingIndex = -1;
            CurvePlayingTones = null;
            var muteSideManager = FittingInstrument.MuteSideManager;
            if (MuteEnabledOnSweepStart && side == Side)
            {
                muteSideManager.MuteEnabled = true;
                MuteEnabledOnSweepStart = true;
            }
            if (!MutedOnSweepStart && side == Side)
            {
                muteSideManager.SetMuteState(false, false);
                MutedOnSweepStart = true;
            }
            IsPlayingTone = false;
        }

        private bool _isPlayingTone;
        public bool IsPlayingTone
        {
            get
            {
                return _isPlayingTone;
            }
            set
            {
                SetProperty(ref _isPlayingTone, value);
            }
        }

        /// <summary>
        /// Only checks that a playback run is in progress.
        /// </summary>
        public void OnFinishedTone(int freq, double level)
        {
            if (CurvePlayingTones == null)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Does nothing unless the instrument, its virtual hearing aid and its fitting preset all
        /// exist. The max-output curve gets an empty index list and the soft curve gets a list
        /// holding index 0.
        /// </summary>
        public void ClearAllSelectedIndices()
        {
            if (FittingInstrument != null && FittingInstrument.VirtualHearingAid != null && FittingInstrument.FittingPreset != null)
            {
                NinetyCurve.OnSelectedAdjustmentsChanged(true, null, new List<int>(), new List<int>(), new List<int>(), false, false, true);
                FiftyCurve.OnSelectedAdjustmentsChanged(true, null, new List<int> { 0 }, new List<int>(), new List<int>(), false, false, true);
            }
        }

        /// <summary>
        /// When doAsync is true, the reset is queued on the current thread's dispatcher at
        /// Background priority, so it runs after pending higher-priority work.
        /// </summary>
        public void ClearAllSelectedIndices(bool doAsync)
        {
            if (doAsync)
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke((Action)ClearAllSelectedIndices, System.Windows.Threading.DispatcherPriority.Background);
            else
                ClearAllSelectedIndices();
        }
    }
}
