using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using ProFit.DataTracking;
using ProFit.Framework.Configuration;
using ProFit.Framework.Utils;
using ProFit.Resources.GlobalResources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingLogicCore.Managers.Tinnitus
{
    /// <summary>
    /// TinnitusSideManager implementation.
    /// </summary>
    public class TinnitusSideManager : ITinnitusSideManager
    {
        /// <summary>
        /// Holds PresetIndex, NoiseLevel, and ShowIfTooLoud information.
        /// </summary>
        private class NoiseLevelTooLoudDetails
        {
            /// <summary>
            /// Per-preset state for the too-loud warning. NoiseLevel is the last computed level, or
            /// null while the stimulus is off. ShowIfTooLoud arms the next warning. IsTooLoud is
            /// the state last reported, so events fire only when it changes.
            /// </summary>
            public NoiseLevelTooLoudDetails(int presetIndex)
            {
                this.PresetIndex = presetIndex;
            }
            public int PresetIndex { get; }
            public double? NoiseLevel { get; set; }
            public bool ShowIfTooLoud { get; set; }

            public bool IsTooLoud { get; set; }
        }

        #region fields

        /// <summary> Stored TinnitusFeature </summary>
        private ITinnitusFeature _tinnitusFeature;
        /// <summary> _virtualHearingAid </summary>
        private PRINOZO.VirtualFitting.HearingAid.IVirtualHearingAid _virtualHearingAid;
        /// <summary> _fittingInstrument </summary>
        private IFittingInstrument _fittingInstrument;
        /// <summary> modeling service</summary>
        private ITinnitusModelingService _tinnitusModelingService;
        /// <summary> noise level for each preset </summary>
        private Dictionary<int, NoiseLevelTooLoudDetails> _noiseLevelTooLoudList;
        /// <summary> TinnitusPlayPauseManager </summary>
        private ITinnitusPlayPauseSideManager _tinnitusPlayPauseSideManager;
        #endregion // fields

        #region ctor
        /// <summary>
        /// constructor
        /// </summary>
        public TinnitusSideManager()
        {
            _tinnitusFeature = null;
        }

        #endregion

        /// <summary>
        /// Bind to TinnitusSideManager to FittingInstrument
        /// </summary>
        /// <param name="fi">The instrument for this side.</param>
        public void BindToInstrument(IFittingInstrument fi)
        {
            _fittingInstrument = fi;
            _virtualHearingAid = fi.VirtualHearingAid;

            // Either component may be absent. When the feature is null, nothing below runs:
            // TinnitusSupport keeps its previous value and no transaction handler is attached.
            _tinnitusFeature = _virtualHearingAid?.GetComponent<ITinnitusFeature>();
            _tinnitusModelingService = _virtualHearingAid?.GetComponent<ITinnitusModelingService>();
            _noiseLevelTooLoudList = new Dictionary<int, NoiseLevelTooLoudDetails>();

            if (_tinnitusFeature != null)
            {
                // With the Tinnitus UI configuration feature on, this side is at most read-only.
                // If no editable preset has a stimulus enabled, the early return skips filling the
                // preset dictionary and subscribing to transactions.
                if (UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.Tinnitus))
                {
                    if (!IsStimulusEnabledInAnyPreset())
                    {
                        TinnitusSupport = SupportLevel.NotSupported;
                        return;
                    }

                    TinnitusSupport = SupportLevel.ReadOnly;
                }
                else
                {
                    TinnitusSupport = SupportLevel.Supported;
                }

                // populate all information that won't change while inside this TinntusWizard view
                var firstPreset = _tinnitusFeature.FeaturePresets.First();
                // First() throws if the feature has no presets. The stimulus-mode map and band
                // count are read from the first preset only and used for every preset.
                IsAudiogramShapedStimulusSupported = firstPreset.TinnitusStimulusMode.PositionMap
                    .ContainsPosition(TinnitusStimulusMode.AudiogramShaped);
                TinnitusBandCount = firstPreset.Bands.Count;

                // A missing SimulateTinnitusPlayPause setting counts as false, and the setting
                // only matters for instruments chosen from simulation.
                var shouldSimulateTinnitusPlayPause =
                    _fittingInstrument.Source == FittingInstrumentSource.ChosenFromSimulation &&
                    AppConfigSettings.GetAppSettingBool("SimulateTinnitusPlayPause").GetValueOrDefault();

                // Without this, TinnitusPlayPauseManager stays null, so callers must handle a
                // missing play/pause manager.
                if (_fittingInstrument.Source.IsLiveOrCloud() || shouldSimulateTinnitusPlayPause)
                {
                    // setup TinnitusPlayPauseManager
                    var playPauseManager = new TinnitusPlayPauseSideManager(_fittingInstrument, GlobalFittingData.Instance.UndoMgr);
                    playPauseManager.Initialize(null);
                    _tinnitusPlayPauseSideManager = playPauseManager;
                }

                // Wizard tools need a Live instrument or the simulation setting; cloud alone is
                // not enough. A custom stimulus is still allowed when the wizard has already been
                // run, so an existing design stays selectable without the tools.
                var isCustomStimulusWizardToolsAllowed = _fittingInstrument.Source == FittingInstrumentSource.Live || shouldSimulateTinnitusPlayPause;
                var isCustomStimulusBeingDesigned = _tinnitusFeature.CustomStimulusSubFeature?.TinnitusWizardHasBeenRun == true;
                IsCustomStimulusAllowed = firstPreset.TinnitusStimulusMode.PositionMap.ContainsPosition(TinnitusStimulusMode.Custom)
                && (isCustomStimulusWizardToolsAllowed || isCustomStimulusBeingDesigned);
                IsCustomStimulusWizardSupported = IsCustomStimulusAllowed && isCustomStimulusWizardToolsAllowed;

                // Keyed by PresetIndex. A duplicate index makes Add throw.
                foreach (var preset in _tinnitusFeature.FeaturePresets.OrderBy(f => f.PresetIndex))
                {
                    _noiseLevelTooLoudList.Add(preset.PresetIndex, new NoiseLevelTooLoudDetails(preset.PresetIndex));
                }

                // Must run after the dictionary is filled, since it iterates its values.
                InitializeNoiseLevel();

                // Subscribed last, once all per-side state exists. UnbindFromInstrument removes
                // this handler.
                _fittingInstrument.TransactionsCompleted += this.OnTransactionComplete;
            }
        }

        /// <summary>
        /// Unbind from FittingInstrument
        /// </summary>
        internal void UnbindFromInstrument()
        {
            // The handler is detached before the fields are nulled, so a late transaction event
            // cannot reach a cleared dictionary.
            TinnitusSupport = SupportLevel.NotSupported;

            if (_fittingInstrument != null)
            {
                _fittingInstrument.TransactionsCompleted -= this.OnTransactionComplete;
            }

            (_tinnitusPlayPauseSideManager as IDisposable)?.Dispose();
            _tinnitusPlayPauseSideManager = null;

            _tinnitusFeature = null;
            _virtualHearingAid = null;
            _fittingInstrument = null;
            _tinnitusModelingService = null;
            _noiseLevelTooLoudList = null;
        }

        /// <summary>
        /// Initializes noise level for each preset.
        /// </summary>
        private void InitializeNoiseLevel()
        {
            // Every preset starts armed and not too loud. A preset already above the limit only
            // warns once its level rises on a later change.
            foreach (var ii in _noiseLevelTooLoudList.Values)
            {
                ii.NoiseLevel = this.CalculateTinnitusNoiseLevel(ii.PresetIndex);

                // we don't want to fire a "too loud" event if any preset is initially set to too loud
                ii.ShowIfTooLoud = true;
                ii.IsTooLoud = false;
            }
        }

        /// <summary>
        /// Tinnitus side
        /// </summary>
        public PRINOZO.Common.ComponentFramework.Data.Side Side => _fittingInstrument.Side;

        /// <summary>
        /// do we support tinnitus fitting on this side managed
        /// </summary>
        public bool IsTinnitusSupported => TinnitusSupport.IsSupported();

        public SupportLevel TinnitusSupport { get; private set; }

        /// <summary>
        /// TinnitusPlayPauseManager
        /// </summary>
        public ITinnitusPlayPauseSideManager TinnitusPlayPauseManager => _tinnitusPlayPauseSideManager;

        /// <summary>
        /// Is support for the AudiogramShaped stimlus available?
        /// </summary>
        public bool IsAudiogramShapedStimulusSupported { get; private set; }

        public bool IsCustomStimulusAllowed { get; private set; }

        public bool IsCustomStimulusWizardSupported { get; private set; }

        public TinnitusWizardStatus CustomStimulusWizardStatus { get; set; }

        public int TinnitusBandCount { get; private set; }

        /// <summary>
        /// indicates if the StimulusMode is enabled or off for the preset
        /// </summary>
        /// <param name="presetIndex"></param>
        /// <returns></returns>
        public bool IsStimulusEnabled(int presetIndex)
        {
            // While the custom stimulus wizard runs, every preset counts as enabled. presetIndex
            // must be a valid index into FeaturePresets.
            return CustomStimulusWizardStatus.IsRunning() || _tinnitusFeature?.FeaturePresets[presetIndex].IsStimulusEnabled() == true;
        }

        public bool IsStimulusEnabledInAnyPreset()
        {
            // GetAllEditablePresets supplies indexes into FeaturePresets. A null instrument or
            // feature gives false unless the wizard is running.
            return CustomStimulusWizardStatus.IsRunning() || _fittingInstrument?.GetAllEditablePresets().Select(idx => _tinnitusFeature?.FeaturePresets[idx]).Any(preset => preset?.IsStimulusEnabled() == true) == true;
        }

        public bool IsTinnitusMicMuted => _tinnitusFeature?.FeaturePresets[_fittingInstrument.CurrentPresetIndex].IsMicrophoneMuted?.Position == true;

        /// <summary>
        /// The warning fires only when the level rises into the recommended limit while armed, and
        /// it then disarms. Example: 70 → 75 at the limit fires true. A following 75 → 76 leaves
        /// isTooLoudNow false, so false is reported. The warning re-arms only once the level is
        /// below the limit.
        /// </summary>
        public void CalculateTinnitusTooLoudAndFireEventsIfChanged(int presetIndex)
        {
            // Throws if presetIndex was not added during binding, including after the early
            // NotSupported return.
            var noiseLevelTooLoudDetails = _noiseLevelTooLoudList[presetIndex];

            // Before setting new NoiseLevel value, cache off various calculation results for shorter code below:
            var noiseLevel = CalculateTinnitusNoiseLevel(presetIndex);
            // A null level (stimulus off) never counts as meeting the limit.
            var meetsOrExceedsRecommendedLimit = noiseLevel.HasValue && _tinnitusModelingService.StimulusMeetsOrExceedsRecommendedLimit(presetIndex);

            // noise level gets too loud when it starts overlapping the recommended noise level
            var isTooLoudNow = false;
            // If either value is null the comparison is false, so a change from or to off takes
            // the "growing" branches.
            if (noiseLevel <= noiseLevelTooLoudDetails.NoiseLevel)
            {   // noise level is NOT growing, so don't show "too loud" warning from here
                // if status has just changed from "too loud" to "NOT too loud", don't do anything here

                if (!meetsOrExceedsRecommendedLimit)
                {
                    // We've gotten to the recommended limits.
                    // allow it to show "too loud", next time noise level changes.
                    noiseLevelTooLoudDetails.ShowIfTooLoud = true;
                }
            }
            else if (!meetsOrExceedsRecommendedLimit)
            {   // noise level IS growing and has not hit recommended limit,
                // so make sure it's allowed show "too loud" again
                // don't fire event in this case
                noiseLevelTooLoudDetails.ShowIfTooLoud = true;
            }
            else if (noiseLevelTooLoudDetails.ShowIfTooLoud)
            {   // Noise level is increasing and evently exceeded (or met) recommended level. Fire event for "too loud" case below
                isTooLoudNow = true;
                noiseLevelTooLoudDetails.ShowIfTooLoud = false;
            }

            // cache off new value so we calculate correctly when called next
            noiseLevelTooLoudDetails.NoiseLevel = noiseLevel;

            // first check to see if there was a change, if so, fire event
            if (noiseLevelTooLoudDetails.IsTooLoud != isTooLoudNow)
            {
                noiseLevelTooLoudDetails.IsTooLoud = isTooLoudNow;
                this.TinnitusTooLoudChanged?.Invoke(this,
                    new TinnitusTooLoudChangedEventArgs(_fittingInstrument.Side, _fittingInstrument.CurrentPresetIndex, presetIndex,
                        PresetUtils.GetLocalizedCurrentEnvironmentName(_virtualHearingAid, presetIndex), isTooLoudNow));
            }
        }

        /// <summary>
        /// Calculates the overall stimulus noise level of the preset
        /// </summary>
        /// <returns>The resulting noise level (in dB(A) SPL)</returns>
        private double? CalculateTinnitusNoiseLevel(int presetIndex)
        {
            // An off stimulus gives null, unless the custom stimulus wizard is running.
            if (!this.IsStimulusEnabled(presetIndex))
            {
                return null;
            }
            else if (_tinnitusModelingService != null)
            {
                return _tinnitusModelingService.GetOverallStimulusLevelInDbASpl(presetIndex);
            }
            // Reached only when there is no modeling service. The cached level is the one stored
            // by the last calculation.
            if (_noiseLevelTooLoudList != null && presetIndex < _noiseLevelTooLoudList.Count)
            {
                // fallback to cached value in case we didn't get a value from the vha.
                return _noiseLevelTooLoudList[presetIndex].NoiseLevel;
            }
            return null;
        }

        /// <summary>
        /// Data tracks the stimulus type and initial levels when a user selects a new stimulus type from
        /// the radio buttons (or a button off).
        /// </summary>
        public void DataTrackDefaultLevelsForSelectedStimulusMode(int presetIndex)
        {
            var stimulusMode = _tinnitusFeature.FeaturePresets[presetIndex].TinnitusStimulusMode.Position;

            var fittingConfig = _virtualHearingAid.GetComponent<PRINOZO.VirtualFitting.Features.FittingConfiguration.IFittingConfigurationFeature>();

            if (fittingConfig.Side.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.HearingAidSide.Left)
            {
                TrackData.TinnitusStimulusShapeSelected("Left Tinnitus Stimulus Shape Selected Memory " + presetIndex, stimulusMode.ToString());
                TrackData.TinnitusTargetMatchCalledLeft(stimulusMode.ToString(), presetIndex);
            }
            else
            {
                TrackData.TinnitusStimulusShapeSelected("Right Tinnitus Stimulus Shape Selected Memory " + presetIndex, stimulusMode.ToString());
                TrackData.TinnitusTargetMatchCalledRight(stimulusMode.ToString(), presetIndex);
            }

            if (stimulusMode != TinnitusStimulusMode.Off)
            {
                TrackData.TrackCurrentTinnitusLevels(fittingConfig.Side.Position == PRINOZO.VirtualFitting.ComponentFramework.Data.HearingAidSide.Left ? "Left Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)" : "Right Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)",
                    GetTinnitusBandLevelsForDataTracking(presetIndex), presetIndex);
            }
        }

        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, with halves to even: 62.5 → 62, 63.5 →
        /// 64.
        /// </summary>
        public List<int> GetTinnitusBandLevelsForDataTracking(int presetIndex)
        {
            var modelingService = _virtualHearingAid.GetComponent<ITinnitusModelingService>();
            var result = new List<int>();

            for (var i = 0; i < TinnitusBandCount; i++)
            {
                // Levels come from the default coupler mode, and band indexes run from 0 to
                // TinnitusBandCount − 1.
                result.Add(Convert.ToInt32(modelingService.GetStimulusLevel(presetIndex, i, PRINOZO.VirtualFitting.ComponentFramework.Data.CouplerMode.Default)));
            }

            return result;
        }

        /// <summary>
        /// Update the tinnitus level information once the fitting instrument transaction is over
        /// as this avoids the calculation happening multiple times if there are multiple changes
        /// </summary>
        private void OnTransactionComplete(object sender, EventArgs e)
            => this.CalculateTinnitusTooLoudAndFireEventsIfChanged(_fittingInstrument.CurrentPresetIndex);

        public event EventHandler<TinnitusTooLoudChangedEventArgs> TinnitusTooLoudChanged;
    }
}
