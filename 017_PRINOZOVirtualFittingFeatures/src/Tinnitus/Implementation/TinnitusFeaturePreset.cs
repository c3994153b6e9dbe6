/*
 * Represents one tinnitus preset: it holds the stimulus mode, the modulation rate, an optional
 * microphone-mute adjustment and the per-band gain adjustments, links them through dependency
 * rules, and works out reserve output and band positions. When onlyIncludeRateOfStimulusModulation
 * is set, only the modulation adjustment is created; the band provider, channels and bands stay
 * null. After injection, OnDependenciesResolved subscribes to deserialization completion and
 * reserve output changes. When deserialization completes, the preset attaches the mute rule,
 * applies the mute rules again, recalculates band positions under preset-linking suppression and
 * raises its own DeserializationCompleted. Preset-movement and session-connect transactions set a
 * flag; when disposed they restore the flag and apply the signal-configuration mute rule again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.VirtualFitting.Features.PresetLinking;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    public class TinnitusFeaturePreset : ITinnitusFeaturePreset, IPresetMovementListenerPreset, ISessionConnectListener,
        IModelInputTinnitusPresetStimulus, IMatrixChangeListener, ITinnitusReadOnlyMaximumValueAccess, ITinnitusPresetDerializationCompletionNotifier,
        IDependencyResolutionListener
    {
        #region Dependencies

        [NeedsDependency] 
        private readonly ITinnitusFeature _tinnitusFeature;

        [NeedsDependency]
        private readonly ISerializationTransactionFactory _serializationTransactionFactory;
        
        [NeedsDependency]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;
        
        /// <summary>
        /// Passed together with the new hearing aid configuration when the maximum tinnitus gain
        /// values are looked up after a matrix change.
        /// </summary>
        [NeedsDependency] private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        /// <summary>
        /// Optional; without it the deserialization handler is never attached, so the mute rule is
        /// never linked and DeserializationCompleted is never raised.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;
        
        /// <summary>
        /// Optional; when it is absent the using block receives null and band recalculation runs
        /// without suppression.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPresetLinkingSuppression _presetLinkingSuppression;

        /// <summary>
        /// Exposed as EnvironmentPreset; CopyTo refuses any target whose environment preset is
        /// missing or not tinnitus compatible.
        /// </summary>
        [NeedsDependency(Required = false)] 
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;
        
        /// <summary>
        /// Optional source of the SignalConfigurationMode adjustment that the microphone-mute rule
        /// follows.
        /// </summary>
        [NeedsDependency(Required = false)] 
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;

        #endregion Dependencies

        #region Local State

        private readonly IIndexedAdjustment<TinnitusModulation> _rateOfStimulusModulation;
        private readonly IIndexedAdjustment<TinnitusStimulusMode> _tinnitusStimulusMode;
        private readonly ITinnitusBandGainProvider _bandGainProvider;
        private readonly IIndexedAdjustment<Boolean> _isMicrophoneMuted;

        /// <summary>
        /// Cache filled on the first read of OrderedAdjustments and never rebuilt afterwards.
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
        private readonly bool _isAutoStreamingPreset;
        
        /// <summary>
        /// Channel entries line up by index with Bands; their frequency limits decide which bands
        /// count toward the reserve output maximum.
        /// </summary>
        private readonly IReadOnlyList<IProductChannel> _tinnitusChannels;

        /// <summary>
        /// Created on the first deserialization completion only, so the dependency of mute on
        /// stimulus mode is attached once even if deserialization completes several times.
        /// </summary>
        private IsMicrophoneMutedDependsOnTinnitusStimulusModeRule _microphoneDependsOnTinnitusStimulusModeRule;

        #endregion Local State

        #region Construction

        public TinnitusFeaturePreset(
            Int32 presetIndex,
            IReadOnlyList<IProductChannel> tinnitusChannels,
            IAdjustmentFactory adjustmentFactory,
            IPositionMap<TinnitusStimulusMode> positionMapForTinnitusStimulusMode,
            IPositionMap<TinnitusModulation> positionMapForRateOfStimulusModulation,
            IPositionMap<Boolean> positionMapForIsMicrophoneMuted,
            Logger logger,
            Boolean isAutoStreamingPreset,
            ITinnitusBandGainProvider bandGainProvider,
            Boolean onlyIncludeRateOfStimulusModulation = false)
        {
            // This map is checked in both construction modes because the modulation adjustment is
            // always created.
            positionMapForRateOfStimulusModulation.ThrowIfNull(nameof(positionMapForRateOfStimulusModulation));

            // The remaining arguments are checked only for a full preset; a modulation-only preset
            // may receive null for them.
            if (!onlyIncludeRateOfStimulusModulation)
            {
                _tinnitusChannels = tinnitusChannels.ThrowIfNull(nameof(tinnitusChannels));
                adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
                positionMapForTinnitusStimulusMode.ThrowIfNull(nameof(positionMapForTinnitusStimulusMode));
                _bandGainProvider = bandGainProvider.ThrowIfNull(nameof(bandGainProvider));
            }

            // A negative preset index throws here, before any adjustment is created.
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            var categorizedLogger = logger.BindCategory(nameof(TinnitusFeaturePreset));
            _isAutoStreamingPreset = isAutoStreamingPreset;
            _rateOfStimulusModulation = adjustmentFactory.CreateAdjustment(
                positionMapForRateOfStimulusModulation,
                nameof(ITinnitusFeaturePreset),
                nameof(RateOfStimulusModulation),
                presetIndex,
                categorizedLogger);

            if (!onlyIncludeRateOfStimulusModulation)
            {
                _tinnitusStimulusMode = adjustmentFactory.CreateAdjustment(
                    positionMapForTinnitusStimulusMode,
                    nameof(ITinnitusFeaturePreset),
                    nameof(TinnitusStimulusMode),
                    presetIndex,
                    categorizedLogger);

                //Null is only provided when the adjustment is NOT required
                if (positionMapForIsMicrophoneMuted != null)
                    _isMicrophoneMuted = adjustmentFactory.CreateAdjustment(
                        positionMapForIsMicrophoneMuted,
                        nameof(ITinnitusFeaturePreset),
                        nameof(IsMicrophoneMuted),
                        presetIndex,
                        categorizedLogger);

                // Auto-streaming presets are fixed to Off, with the position set before the
                // adjustment is disabled.
                if (_isAutoStreamingPreset)
                {
                    //Set the tinnitus stimulus mode to off and disable
                    TinnitusStimulusMode.Position = Tinnitus.TinnitusStimulusMode.Off;
                    TinnitusStimulusMode.Enabled = false;
                }

                // The modulation rate's availability follows the stimulus mode through the common
                // rule.
                RateOfStimulusModulation?.DependsOn(TinnitusStimulusMode, RateOfModulationDependsOnTinnitusStimulusModeRule.Common);
                
                // Bands come straight from the band gain provider, and each one is then subscribed
                // so that any band move raises ModelChanged.
                Bands = _bandGainProvider.Bands;
                TrackWhenModelChanges();
            }
        }
        #endregion Construction

        #region I/F and public properties

        public Int32 PresetIndex { get; }

        /// <summary>
        /// The order is stimulus mode, modulation, microphone mute, then bands, with null entries
        /// removed; for example, a preset built without a mute map lists mode, modulation and bands
        /// only.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments =>
            _orderedAdjustments ?? (_orderedAdjustments = new IIndexedAdjustment[]
            {
                _tinnitusStimulusMode, _rateOfStimulusModulation, _isMicrophoneMuted
            }.Concat(_bandGainProvider.Bands).Where(a => null != a).AsReadOnlyList());

        public IAdjustment<TinnitusModulation> RateOfStimulusModulation => _rateOfStimulusModulation;

        public IAdjustment<TinnitusStimulusMode> TinnitusStimulusMode => _tinnitusStimulusMode;

        public IReadOnlyList<IAdjustment<Int32>> Bands { get; }

        public IAdjustment<Boolean> IsMicrophoneMuted => _isMicrophoneMuted;

        #region IModelInputTinnitussPresetStimulus

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion IModelInputTinnitussPresetStimulus

        #region Tinnitus Therapy If Needed

        public IEnumerable<Int32> TinnitusTherapySubBandShaping => _bandGainProvider.TinnitusTherapySubBandShaping;
        public Boolean IsAutoStreamingPreset => _isAutoStreamingPreset;

        #endregion Tinnitus Therapy If Needed

        public IEnvironmentsFeaturePreset EnvironmentPreset => _environmentsFeaturePreset;

        #endregion I/F and public properties

        #region Private methods and handlers

        private void TrackWhenModelChanges()
        {
            foreach (var adjustment in Bands)
            {
                adjustment.PositionChanged += BandPositionChanged;
            }
        }
        
        private void BandPositionChanged(Object sender, PositionChangedEventArgs<Int32> e)
        {
            // The model input source is derived from this preset's index, so listeners can tell
            // which preset changed.
            ModelChanged?.Invoke(this, new ModelChangedEventArgs(PresetIndex.ToMecoModelInputSource()));
        }

        /// <summary>
        /// Considers only channels overlapping roughly 750–4750 Hz (low below 4750, high above
        /// 750). For each one it takes the headroom between the top band position and the band's
        /// current position, uses the smallest headroom (clamped at zero), adds the current reserve
        /// output, and snaps the result to an enabled reserve position. Example: top position 20,
        /// bands at 15 and 18 give headroom 5 and 2, so the minimum is 2; with reserve output at 10
        /// the target is 12.
        /// </summary>
        public Int32 GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel()
        {
            //The maximum band value equals the maximum value for tinnitus stimulus mode.
            var maxTinnitusStimulusLevelPosition = Bands.First().PositionMap.OrderedPositions.Last();

            var minimumBandLevel = _tinnitusChannels
                .IndexesWhere(x => x.LowFrequency < 4750 && x.HighFrequency > 750)
                .Min(bandIndex => maxTinnitusStimulusLevelPosition - Bands[bandIndex].Position);

            var positionForMinimumBandLevel = Math.Max(0, minimumBandLevel) + _tinnitusFeature.ReserveOutput.Position;
            return GetClosestEnabledReserveOutputPosition(positionForMinimumBandLevel);
        }

        /// <summary>
        /// The request is capped at the highest reserve position, and the largest enabled position
        /// not above that cap is returned. Example: with positions 0–15 where 12 is disabled, a
        /// request of 12 yields 11, and a request of 30 is capped to 15.
        /// </summary>
        private Int32 GetClosestEnabledReserveOutputPosition(Int32 totalRemainingReserveGain)
        {
            var maxReserveGainPosition = Math.Min(_tinnitusFeature.ReserveOutput.PositionMap.OrderedPositions.Max(),
                totalRemainingReserveGain);

            return _tinnitusFeature.ReserveOutput.PositionMap.ToOrderedEnumerable()
                .Where(x => x.Key <= maxReserveGainPosition && x.Value.Enabled)
                .Select(x => x.Key).Last();
        }

        /// <summary>
        /// Returns false for the same index, when either preset's stimulus mode is disabled, or
        /// when the target has no tinnitus-compatible environment or is auto-streaming; an unknown
        /// index throws. Otherwise it copies mode, mute, modulation and every band by index, then
        /// returns true.
        /// </summary>
        public Boolean CopyTo(Int32 targetPresetIndex)
        {
            if (targetPresetIndex == PresetIndex)
                return false;

            if (!_tinnitusFeature.FeaturePresets.PresetIndexes.Contains(targetPresetIndex))
            {
                throw new ArgumentOutOfRangeException(
                    string.Format(CultureInfo.InvariantCulture, "{0} is not a valid preset index.", targetPresetIndex));
            }

            var targetPreset = _tinnitusFeature.FeaturePresets[targetPresetIndex];
            if (!TinnitusStimulusMode.Enabled || !targetPreset.TinnitusStimulusMode.Enabled)
                return false;

            if (targetPreset.EnvironmentPreset == null ||
                !targetPreset.EnvironmentPreset.Environment.IsTinnitusCompatible() || targetPreset.IsAutoStreamingPreset)
                return false;

            // All copies are grouped in one serialization transaction.
            using (_serializationTransactionFactory.BeginSerializationTransaction())
            {
                // Stimulus mode is copied with the plain setter, while the other values are forced
                // with SetPositionEvenIfDisabled so they land even on disabled positions.
                targetPreset.TinnitusStimulusMode.Position = TinnitusStimulusMode.Position;
                if (IsMicrophoneMuted != null && targetPreset.IsMicrophoneMuted != null)
                    targetPreset.IsMicrophoneMuted.SetPositionEvenIfDisabled(IsMicrophoneMuted.Position);
                targetPreset.RateOfStimulusModulation.SetPositionEvenIfDisabled(RateOfStimulusModulation.Position);
                for(Int32 bandIndex = 0; bandIndex < Bands.Count; bandIndex++)
                    targetPreset.Bands[bandIndex].SetPositionEvenIfDisabled(Bands[bandIndex].Position);

                return true;
            }
        }

        /// <summary>
        /// Fetches the maximum tinnitus gain values for the new configuration and firmware version,
        /// and hands them to the band provider.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            var max = _matrixDefiningParameterValuesProvider.GetMaximumTinnitusGainParameterValues(newHearingAidConfiguration, _firmwareConfigurationVersion);
            _bandGainProvider.UpdateAbsoluteMaximumValues(max);
        }
        
        /// <summary>
        /// Converts a desired gain into a band position: difference = absolute limit − reserve
        /// output − gain rounded away from zero, and the result is top editor position −
        /// difference, clamped to 0..top. Example: limit 40, reserve 5 and gain 30.5 round to 31,
        /// giving a difference of 4; with a top position of 20 the result is 16.
        /// </summary>
        public Int32 FindClosestPositionForBand(Double desiredGain, Int32 productChannelIndex)
        {
            var absoluteLimit = TinnitusBandMaximumValues[productChannelIndex];
            var limitFromEditor = Bands[productChannelIndex].PositionMap.OrderedPositions.Max();
            
            var positionDifference = Convert.ToInt32(absoluteLimit - _tinnitusFeature.ReserveOutput.Position - Math.Round(desiredGain, 0, MidpointRounding.AwayFromZero));
            
            return (limitFromEditor - positionDifference).LimitByBounds(0, limitFromEditor);
        }

        /// <summary>
        /// The previous flag value is saved and restored rather than cleared, so a nested
        /// transaction leaves the flag set for the outer one; on dispose the signal-configuration
        /// mute rule is applied again.
        /// </summary>
        public IDisposable BeginPresetMovementTransaction()
        {
            var current = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            return new DisposableTransaction(() =>
            {
                IsPresetMovementInProgress = current;
                ForceTinnitusMicrophoneMutedRuleDependsOnAudioInputFeatureAdjustments();
            });
        }

        public Boolean IsPresetMovementInProgress { get; private set; }

        public Boolean IsSessionConnectInProgress { get; private set; }

        public IReadOnlyList<Int32> TinnitusBandMaximumValues => _bandGainProvider.MaximumBandValues;

        /// <summary>
        /// Works like the preset-movement transaction: the prior value is restored on dispose, and
        /// the mute rule then runs again.
        /// </summary>
        public IDisposable BeginSessionConnectTransaction()
        {
            var currentValue = IsSessionConnectInProgress;
            IsSessionConnectInProgress = true;

            return new DisposableTransaction(() =>
            {
                IsSessionConnectInProgress = currentValue;
                ForceTinnitusMicrophoneMutedRuleDependsOnAudioInputFeatureAdjustments();
            });
        }
        
        /// <summary>
        /// Runs the signal-configuration mute rule with identical old and new positions, so mute
        /// follows the current signal configuration without a real position change. This is skipped
        /// when there is no mute adjustment or no audio input signal configuration.
        /// </summary>
        private void ForceTinnitusMicrophoneMutedRuleDependsOnAudioInputFeatureAdjustments()
        {
            if (_isMicrophoneMuted != null && _audioInputFeaturePreset?.SignalConfigurationMode != null)
            {
                var currentPosition = _audioInputFeaturePreset.SignalConfigurationMode.Position;
                TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode.Common.Apply(
                    _audioInputFeaturePreset.SignalConfigurationMode,
                    new PositionChangedEventArgs<SignalConfigurationMode>(currentPosition, currentPosition, false), 
                    IsMicrophoneMuted);
            }
        }

        #endregion Private methods and handlers

        #region Implementation of IDependencyResolutionListener

        /// <summary>
        /// Deserialization and reserve output subscriptions are made only for full presets, meaning
        /// those with a band gain provider.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_bandGainProvider != null)
            {
                if (_deserializationNotifier != null)
                    _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
                if (_tinnitusFeature.ReserveOutput != null)
                    _tinnitusFeature.ReserveOutput.PositionChanged += ReserveOutput_PositionChanged;
            }
            
            // Microphone mute follows the audio input signal configuration whenever that
            // adjustment exists.
            if (_audioInputFeaturePreset?.SignalConfigurationMode != null)
            {
                IsMicrophoneMuted.DependsOn(_audioInputFeaturePreset.SignalConfigurationMode, TinnitusMicrophoneMutedRuleDependsOnSignalConfigurationMode.Common);
            }
        }

        /// <summary>
        /// Each reserve output move makes the calculator recompute the band positions.
        /// </summary>
        private void ReserveOutput_PositionChanged(Object sender, PositionChangedEventArgs<Int32> e)
        {
            _bandGainProvider.BandAndParameterValueCalculator.CalculateTinnitusBandPositionsOnReserveOutputChange(e);
        }

        /// <summary>
        /// The mode rule is linked once, the signal-configuration rule is applied again, and then
        /// the mode rule is applied with an unchanged mode, so the stimulus-mode rule has the last
        /// word on mute. Band recalculation and the preset's own completion event follow.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            if (_isMicrophoneMuted != null)
            {
                if (_microphoneDependsOnTinnitusStimulusModeRule == null)
                {
                    _microphoneDependsOnTinnitusStimulusModeRule = new IsMicrophoneMutedDependsOnTinnitusStimulusModeRule();
                    IsMicrophoneMuted.DependsOn(TinnitusStimulusMode, _microphoneDependsOnTinnitusStimulusModeRule);
                }

                ForceTinnitusMicrophoneMutedRuleDependsOnAudioInputFeatureAdjustments();

                var args = new PositionChangedEventArgs<TinnitusStimulusMode>(TinnitusStimulusMode.Position, TinnitusStimulusMode.Position, false);
                _microphoneDependsOnTinnitusStimulusModeRule.Apply(TinnitusStimulusMode, args, IsMicrophoneMuted);
            }

            // The band recalculation runs inside a preset-linking suppression transaction when
            // that service is available.
            using (_presetLinkingSuppression?.BeginPresetLinkingSuppressionTransaction(false, true))
            {
                _bandGainProvider.BandAndParameterValueCalculator.CalculateTinnitusBandPositionsOnDeserializationComplete();
            }

            RaiseDeserializationComplete();
        }

        public event EventHandler<TinnitusPresetDeserializedEventArgs> DeserializationCompleted;

        private void RaiseDeserializationComplete()
        {
            DeserializationCompleted?.Invoke(this, new TinnitusPresetDeserializedEventArgs(PresetIndex));
        }

        #endregion
    }
}
