using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using Shared.Framework.Components;
using HearingAidSide = PRINOZO.VirtualFitting.ComponentFramework.Data.HearingAidSide;

namespace ProFit.Application.FittingLogicCore.Managers
{
    /// <summary>
    /// Class TinnitusSideManager.
    /// Implements the <see cref="ITinnitusSideManager" />
    /// </summary>
    /// <seealso cref="TinnitusSideManager" />
    /// <seealso cref="ITinnitusSideManager" />
    public class TinnitusSideManager : ITinnitusSideManager
    {
        private ITinnitusFeature _tinnitusFeature;
        private IVirtualHearingAid _virtualHearingAid;
        private IFittingInstrument _fittingInstrument;
        private ITinnitusModelingService _tinnitusModelingService;
        private Dictionary<int, NoiseLevelTooLoudDetails> _noiseLevelTooLoudList;
        private ProFit.Framework.Communications.Interfaces.ILastKnownProtocolCommandStateProvider _lastKnownProtocolCommandStateProvider;
        private bool _isStimulusPaused;

        /// <summary>
        /// Gets or sets a value indicating whether [should play stimulus during undo].
        /// </summary>
        /// <value><c>true</c> if [should play stimulus during undo]; otherwise, <c>false</c>.</value>
        public bool ShouldPlayStimulusDuringUndo { get; set; } = true;

        public TinnitusSideManager()
        {
            _tinnitusFeature = null;
        }

        public void BindToInstrument(IFittingInstrument fi)
        {
            _fittingInstrument = fi;
            _virtualHearingAid = fi.VirtualHearingAid;
            _tinnitusFeature = _virtualHearingAid?.GetComponent<ITinnitusFeature>();
            _noiseLevelTooLoudList = new Dictionary<int, NoiseLevelTooLoudDetails>();

            if (_tinnitusFeature != null)
            {
                // Support flags and band count come from the first preset only, so every preset is
                // taken to share the same stimulus modes and band layout. First throws if the
                // feature has no presets.
                var tinnitusPreset1 = _tinnitusFeature.FeaturePresets.First();
                SupportsAudiogramShapedStimulus = tinnitusPreset1.TinnitusStimulusMode.PositionMap.ContainsPosition(TinnitusStimulusMode.AudiogramShaped);
                IsCustomStimulusSupported = tinnitusPreset1.TinnitusStimulusMode.PositionMap.ContainsPosition(TinnitusStimulusMode.Custom);
                TinnitusBandCount = tinnitusPreset1.Bands.Count;
                _tinnitusModelingService = _virtualHearingAid.GetComponent<ITinnitusModelingService>();

                foreach (ITinnitusFeaturePreset preset in _tinnitusFeature.FeaturePresets.OrderBy(f => f.PresetIndex))
                {
                    // Keys are preset indexes, and CalculateTinnitusNoiseLevel's fallback indexes
                    // this list by position, so indexes are expected to run from zero without
                    // gaps.
                    _noiseLevelTooLoudList.Add(preset.PresetIndex, new NoiseLevelTooLoudDetails(preset.PresetIndex));
                }

                // The subscription is made only when the feature exists, and UnbindFromInstrument
                // removes it unconditionally, which is harmless because removing an unknown
                // handler does nothing.
                _fittingInstrument.TransactionsCompleted += OnTransactionComplete;

                if (TinnitusPausingSupported)
                {
                    foreach (ITinnitusFeaturePreset tinnitusFeaturePreset in _tinnitusFeature.FeaturePresets)
                    {
                        tinnitusFeaturePreset.TinnitusStimulusMode.PositionChanged += OnTinnitusStimulusModeChanged;
                    }
                }

                // The device model is looked up by side, so each side manager listens only to its
                // own ear's mute state.
                _lastKnownProtocolCommandStateProvider = _fittingInstrument.CommServices.CommunicationsManager.GetDeviceModel(_fittingInstrument.Side).LastKnownProtocolCommandStateProvider;
                _lastKnownProtocolCommandStateProvider.IsTinnitusStimulusMutedChanged += LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged;
            }

            // This runs even without a tinnitus feature, and the list is then empty, so no level
            // is computed.
            InitializeNoiseLevel();
        }

        internal void UnbindFromInstrument()
        {
            // This must be checked before the fields are cleared below, because
            // TinnitusPausingSupported reads _tinnitusFeature and _fittingInstrument.
            if (TinnitusPausingSupported)
            {
                foreach (ITinnitusFeaturePreset tinnitusFeaturePreset in _tinnitusFeature.FeaturePresets)
                {
                    tinnitusFeaturePreset.TinnitusStimulusMode.PositionChanged -= OnTinnitusStimulusModeChanged;
                }
            }

            if (_lastKnownProtocolCommandStateProvider != null)
            {
                _lastKnownProtocolCommandStateProvider.IsTinnitusStimulusMutedChanged -= LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged;
                _lastKnownProtocolCommandStateProvider = null;
            }

            if (_fittingInstrument != null)
            {
                _fittingInstrument.TransactionsCompleted -= OnTransactionComplete;
            }

            _tinnitusFeature = null;
            _virtualHearingAid = null;
            _fittingInstrument = null;
            _tinnitusModelingService = null;
            _noiseLevelTooLoudList = null;
        }

        private void InitializeNoiseLevel()
        {
            foreach (NoiseLevelTooLoudDetails details in _noiseLevelTooLoudList.Values)
            {
                details.NoiseLevel = CalculateTinnitusNoiseLevel(details.PresetIndex);
                // While this is true, the next rise into the too-loud range raises the alert once.
                details.ShowIfTooLoud = true; // Default this to true, it gets set to false once the alert has been raised
                details.IsTooLoud = false;
            }
        }

        #region Property Definitions

        /// <summary>
        /// Gets a value indicating whether this instance is tinnitus supported.
        /// </summary>
        /// <value><c>true</c> if this instance is tinnitus supported; otherwise, <c>false</c>.</value>
        public bool IsTinnitusSupported => _tinnitusFeature != null;

        /// <summary>
        /// Gets the attached EnvironmentSystem's side
        /// </summary>
        public Side Side => _fittingInstrument.Side;

        /// <summary>
        /// Gets a value indicating whether the attached instrument supports audiogram-shaped stimulus
        /// </summary>
        /// <remarks>
        /// Calculating the tinnitus levels requires extra processing.  If we know we're not going to
        /// support audiogram-shaped, we can save time by skipping that step.
        /// </remarks>
        public bool SupportsAudiogramShapedStimulus { get; private set; }

        /// <summary>
        /// Gets a value indicating whether tinnitus Custom stimulus is supported.
        /// </summary>
        /// <value>A value indicating whether tinnitus Custom stimulus is supported</value>
        public bool IsCustomStimulusSupported { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is custom stimulus wizard running.
        /// </summary>
        /// <value><c>true</c> if this instance is custom stimulus wizard running; otherwise, <c>false</c>.</value>
        public bool IsCustomStimulusWizardRunning { get; set; }

        /// <summary>
        /// Gets the tinnitus band count.
        /// </summary>
        /// <value>The tinnitus band count.</value>
        public int TinnitusBandCount { get; private set; }

        #endregion //  end of Property Definitions

        #region method definit

        /// <summary>
        /// Determines whether the specified preset is enabled.
        /// </summary>
        /// <param name="presetIndex">Index of the preset.</param>
        /// <returns><c>true</c> if the specified preset is enabled; otherwise, <c>false</c>.</returns>
        public bool IsStimulusEnabled(int presetIndex)
        {
            // While the custom stimulus wizard runs, every preset counts as enabled, whatever its
            // own setting says.
            return IsCustomStimulusWizardRunning ? true : _tinnitusFeature?.FeaturePresets[presetIndex].IsStimulusEnabled() ?? false;
        }

        /// <summary>
        /// Determines whether the specified preset is enabled in any preset.
        /// </summary>
        /// <returns><c>true</c> if the specified preset is enabled in any preset; otherwise, <c>false</c>.</returns>
        public bool IsStimulusEnabledInAnyPreset()
        {
            return IsCustomStimulusWizardRunning ? true : _tinnitusFeature?.FeaturePresets.Any(p => p.IsStimulusEnabled()) ?? false;
        }

        /// <summary>
        /// Gets a value indicating whether tinnitus is muted
        /// </summary>
        public bool IsTinnitusMicMuted => _tinnitusFeature?.FeaturePresets[_fittingInstrument.CurrentPresetIndex].IsMicrophoneMuted?.Position == true;

        /// <summary>
        /// Gets a value indicating whether tinnitus pausing is supported.
        /// </summary>
        /// <value><c>true</c> if tinnitus pausing is supported; otherwise, <c>false</c>.</value>
        public bool TinnitusPausingSupported => (AppConfigSettings.GetAppSettingBool("TinnitusPausingSupported") ?? true) && IsTinnitusSupported && (_fittingInstrument?.Source.IsLiveOrCloud() ?? false);

        /// <summary>
        /// Gets a value indicating whether [is stimulus paused].
        /// </summary>
        /// <value><c>true</c> if [is stimulus paused]; otherwise, <c>false</c>.</value>
        public bool IsStimulusPaused
        {
            get
            {
                return _isStimulusPaused;
            }
            private set
            {
                _isStimulusPaused = value;
                // The event is raised on every assignment, even when the value does not change.
                IsStimulusPausedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the tinnitus stimulus paused state.
        /// </summary>
        /// <param name="mute">If set to <c>true</c> [mute].</param>
        public async Task SetTinnitusStimulusPausedStateAsync(bool mute)
        {
            // This only sends the mute request. IsStimulusPaused changes later, when the device
            // state provider reports back.
            if (TinnitusPausingSupported && (mute != IsStimulusPaused))
            {
                if (_fittingInstrument?.CanCommunicateWithLiveInstrument ?? false)
                {
                    var commManager = _fittingInstrument.CommServices?.CommunicationsManager;

                    if ((commManager?.TaskRunner != null) && (_lastKnownProtocolCommandStateProvider != null))
                    {
                        await _lastKnownProtocolCommandStateProvider.SetTinnitusStimulusMutedAsync(mute).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when [is stimulus paused changed].
        /// </summary>
        [WeakEvent]
        public event EventHandler IsStimulusPausedChanged;

        /// <summary>
        /// Calculates the tinnitus too loud and fire events if changed.
        /// </summary>
        public void CalculateTinnitusTooLoudAndFireEventsIfChanged(int presetIndex)
        {
            NoiseLevelTooLoudDetails noiseLevelTooLoudDetails = _noiseLevelTooLoudList[presetIndex];
            double? noiseLevel = CalculateTinnitusNoiseLevel(presetIndex);

            // A disabled preset yields a null level and is never too loud, so the modeling service
            // is not asked about it.
            bool isTooLoud = noiseLevel.HasValue && _tinnitusModelingService.StimulusMeetsOrExceedsRecommendedLimit(presetIndex);
            bool fireEvent = false;

            // A null level compares false here, so a disabled preset always takes the else branch,
            // where isTooLoud is false and the alert is re-armed.
            if (noiseLevel <= noiseLevelTooLoudDetails.NoiseLevel)
            {
                // If noise level goes below the recommended limit we need the alert to show again
                if (!isTooLoud)
                {
                    noiseLevelTooLoudDetails.ShowIfTooLoud = true;
                }
            }
            else
            {
                // If the new noise level is at or above the recommended limit, the alert hasn't been shown yet and we should show it.
                if (!isTooLoud)
                {
                    noiseLevelTooLoudDetails.ShowIfTooLoud = true;
                }
                else if (noiseLevelTooLoudDetails.ShowIfTooLoud)
                {
                    fireEvent = true;
                    noiseLevelTooLoudDetails.ShowIfTooLoud = false;
                }
            }

            noiseLevelTooLoudDetails.NoiseLevel = noiseLevel;

            // IsTooLoud only follows fireEvent, so the true event goes out once per crossing and a
            // false event follows on the next recalculation, even if the level stays too loud.
            if (noiseLevelTooLoudDetails.IsTooLoud != fireEvent)
            {
                noiseLevelTooLoudDetails.IsTooLoud = fireEvent;
                TinnitusTooLoudChanged?.Invoke(this, new TinnitusTooLoudChangedEventArgs(_fittingInstrument.Side, _fittingInstrument.CurrentPresetIndex,
                                                                                         presetIndex, PresetUtils.GetLocalizedCurrentEnvironmentName(_virtualHearingAid, presetIndex), fireEvent));
            }
        }

        private double? CalculateTinnitusNoiseLevel(int presetIndex)
        {
            // A disabled preset has no level, so it can never be too loud.
            if (!IsStimulusEnabled(presetIndex))
            {
                return null;
            }

            if (_tinnitusModelingService != null)
            {
                return _tinnitusModelingService.GetOverallStimulusLevelInDbASpl(presetIndex);
            }

            // With no modeling service, the last stored level is kept, so the too-loud state can
            // only change when enabled turns on or off.
            if ((_noiseLevelTooLoudList != null) && (presetIndex < _noiseLevelTooLoudList.Count))
            {
                return _noiseLevelTooLoudList[presetIndex].NoiseLevel;
            }

            return null;
        }

        /// <summary>
        /// Occurs when [tinnitus too loud changed].
        /// </summary>
        public event EventHandler<TinnitusTooLoudChangedEventArgs> TinnitusTooLoudChanged;

        /// <summary>
        /// Track ifferently based on side and mode
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        public void DataTrackDefaultLevelsForSelectedStimulusMode(int presetIndex)
        {
            var selectedTinnitusStimulusMode = _tinnitusFeature.FeaturePresets[presetIndex].TinnitusStimulusMode.Position;
            // The side is read from the fitting configuration feature, not from
            // _fittingInstrument.Side. Any value other than Left is tracked as Right.
            var selectedHAToTrack = _virtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>().Side.Position;

            if (selectedHAToTrack == HearingAidSide.Left)
            {
                TrackData.TinnitusStimulusShapeSelected("Left Tinnitus Stimulus Shape Selected Memory " + presetIndex.ToString(), selectedTinnitusStimulusMode.ToString());
                TrackData.TinnitusTargetMatchCalledLeft(selectedTinnitusStimulusMode.ToString(), presetIndex);
            }
            else
            {
                TrackData.TinnitusStimulusShapeSelected("Right Tinnitus Stimulus Shape Selected Memory " + presetIndex.ToString(), selectedTinnitusStimulusMode.ToString());
                TrackData.TinnitusTargetMatchCalledRight(selectedTinnitusStimulusMode.ToString(), presetIndex);
            }

            if (selectedTinnitusStimulusMode != TinnitusStimulusMode.Off)
            {
                TrackData.TrackCurrentTinnitusLevels(selectedHAToTrack == HearingAidSide.Left ? "Left Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)" : "Right Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)", GetTinnitusBandLevelsForDataTracking(presetIndex), presetIndex);
            }
        }

        /// <summary>
        /// Gets the tinnitus band levels for data tracking.
        /// </summary>
        /// <param name="presetIndex">The preset index.</param>
        /// <returns>List&lt;System.Int32&gt;.</returns>
        public List<int> GetTinnitusBandLevelsForDataTracking(int presetIndex)
        {
            var tinnitusModelingService = _virtualHearingAid.GetComponent<ITinnitusModelingService>();
            var bandLevels = new List<int>();

            for (var i = 0; i < TinnitusBandCount; i++)
            {
                // Convert.ToInt32 rounds to the nearest integer, with halves going to even, so
                // 72.5 becomes 72 and 73.5 becomes 74.
                bandLevels.Add(Convert.ToInt32(tinnitusModelingService.GetStimulusLevel(presetIndex, i, PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.Coupler2cc)));
            }

            return bandLevels;
        }

        #endregion //end of method definition

        /// <summary>
        /// async void is used because it is an event handler, so any exception escapes to the
        /// synchronization context instead of the caller.
        /// </summary>
        private async void OnTinnitusStimulusModeChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            if (e.NewPosition == TinnitusStimulusMode.Off)
            {
                // Playback resumes only once every preset is off, after the enable write for the
                // current memory finishes within 3000 ms. On timeout the stimulus stays paused.
                if (!_tinnitusFeature.FeaturePresets.Any(f => f.IsStimulusEnabled()))
                {
                    ParameterIdentifier currentPresetStimulusEnabledParameterIdentifier = GetStimulusEnabledParameterIdentifier();

                    using (var taskCompletionMonitor = new ParameterWriteMonitor(currentPresetStimulusEnabledParameterIdentifier, 3000))
                    {
                        var monitorCompletedSuccessfully = await taskCompletionMonitor.WaitForCompletionAsync().ConfigureAwait(false);

                        if (monitorCompletedSuccessfully)
                        {
                            await SetTinnitusStimulusPausedStateAsync(false).ConfigureAwait(false);
                        }
                    }
                }
            }
            else if ((GlobalFittingData.Instance.UndoMgr.UndoRedoOperationInProgress) && (ShouldPlayStimulusDuringUndo == true))
            {
                // During undo or redo, playback resumes only when the real-time runner for this
                // side is not running.
                if (_fittingInstrument.FittingDataManager.RealTimeManager.RealTimeRunnerStatus[Side] != ProFit.Application.FittingLogicCore.RealTime.RealTimeStatus.Running)
                {
                    await SetTinnitusStimulusPausedStateAsync(false).ConfigureAwait(false);
                }
            }
            else
            {
                // Any other mode change pauses the stimulus.
                await SetTinnitusStimulusPausedStateAsync(true).ConfigureAwait(false);
            }
        }


        private void LastKnownProtocolCommandStateProvider_IsTinnitusStimulusMutedChanged(object sender, bool e)
        {
            IsStimulusPaused = e;
        }

        private void OnTransactionComplete(object sender, EventArgs e)
        {
            CalculateTinnitusTooLoudAndFireEventsIfChanged(_fittingInstrument.CurrentPresetIndex);
        }

        private ParameterIdentifier GetStimulusEnabledParameterIdentifier()
        {
            // The parameter names count memories from one, so preset index 0 maps to "Memory1".
            int num = _fittingInstrument.CurrentPresetIndex + 1;
            var value = FormattableString.Invariant($"Memory{num}");
            return new ParameterIdentifier(value, "TinnitusTherapyEnable");
        }

        private class NoiseLevelTooLoudDetails
        {
            public NoiseLevelTooLoudDetails(int presetIndex)
            {
                PresetIndex = presetIndex;
            }

            public int PresetIndex { get; }

            public double? NoiseLevel { get; set; }

            public bool ShowIfTooLoud { get; set; }

            public bool IsTooLoud { get; set; }
        }
    }
}
