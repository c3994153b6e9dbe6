/*
 * Estimates feedback potential for each preset by subtracting a max stable gain (MSG) spectrum
 * from the preset's modeled soft-input gain, both in the 2cc coupler, and condensing the
 * difference to one value per MECO product channel. These per-channel values answer four things:
 * whether a preset can feed back, whether mid-frequency management or the fast compressor channel
 * mask should be switched on, and which channels' soft gain to step down. Modeled soft gain, MSG
 * picks and channel maps are cached per preset index in concurrent dictionaries. Events wired in
 * OnDependenciesResolved clear those caches, so that method must run before cached results can be
 * trusted across model changes. The caches are also cleared when a model-changed transaction is
 * open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    /// <summary>
    /// Fields marked NeedsDependency are injected, and those with Required = false may be null, so
    /// each is reached through a null check, an as cast or the ?. operator before use.
    /// </summary>
    public class PotentialFeedbackService : IPotentialFeedbackService, IDependencyResolutionListener
    {
        [NeedsDependency]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;
        [NeedsDependency(Required = false)]
        private readonly IModelInputFBCMaxStableGain _modelInputFbcMaxStableGain;
        [NeedsDependency]
        private readonly IMaxStableGainService _maxStableGainService;
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationModelingService _frequencyTranslationModelingService;
        [NeedsDependency(Required = false)]
        private readonly IPresetEnabledFeature _presetEnabledFeature;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly IAudioInputFeature _audioInputFeature;
        [NeedsDependency(Required = false)]
        private readonly ITinnitusFeature _tinnitusFeature;
        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;
        [NeedsDependency(Required = false)]
        private readonly IAdaptiveTuningFeature _adaptiveTuningFeature;
        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;
        /// <summary>
        /// Per preset index, the raw 2cc MSG spectrum of the type with the highest feedback
        /// potential, stored unfiltered so potential can be recomputed from it on each call.
        /// </summary>
        private readonly ConcurrentDictionary<int, Spectrum> _msgWithHighestFeedbackPotentialPerMemory = new ConcurrentDictionary<int, Spectrum>();
        /// <summary>
        /// Per preset index, the same MSG type's spectrum after it is reduced to one minimum value
        /// per MECO channel.
        /// </summary>
        private readonly ConcurrentDictionary<int, Spectrum> _filteredMsgWithHighestFeedbackPotentialPerMemory = new ConcurrentDictionary<int, Spectrum>();
        /// <summary>
        /// Per preset index, the modeled soft-input response adapted to the MSG spectrum
        /// definition; it is the minuend of every feedback potential calculation.
        /// </summary>
        private readonly IDictionary<int, Spectrum> _verySoftGainSpectrums = new ConcurrentDictionary<int, Spectrum>();
        /// <summary>
        /// Per preset index, a map from MECO channel index to the highest potential level above
        /// LimitForFeedbackPotential found in that channel across applicable MSG types.
        /// </summary>
        private readonly IDictionary<int, IDictionary<int, double>> _channelsWithPotentialFeedback = new ConcurrentDictionary<int, IDictionary<int, double>>();

        private const bool LimitByFullOnGain = true;
        /// <summary>
        /// A tone counts as feedback potential only when soft gain exceeds MSG by more than this,
        /// so 0.6 counts and 0.5 does not.
        /// </summary>
        private const double LimitForFeedbackPotential = 0.5;
        /// <summary>
        /// A potential level at or above this value counts as an insufficient margin: -4 qualifies,
        /// while -7 leaves a margin of 7 dB and does not.
        /// </summary>
        private const double LimitForSufficientGainMargin = -6;
        /// <summary>
        /// Coupler passed to every MSG spectrum request so MSG and the 2cc soft response line up
        /// when subtracted.
        /// </summary>
        private const CouplerMode Coupler = CouplerMode.TwoCc;

        #region Public
        /// <summary>
        /// Each check below can only rule a preset out; the preset counts as capable only when all
        /// four pass. Because IsPresetEnabled returns false without the preset-enabled feature,
        /// every preset is reported incapable in that case.
        /// </summary>
        public bool IsPresetCapableOfProducingFeedback(int presetIndex)
        {
            if (!IsPresetEnabled(presetIndex))
            {
                return false;
            }

            if (IsPhoneRelatedPresetWithNoMic(presetIndex))
            {
                return false;
            }

            if (IsTinnitusEnabledAndMicrophoneOff(presetIndex))
            {
                return false;
            }

            if (IsCrosFittingWithReceiverMicOff(presetIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true when at least one MECO channel has potential above 0.5 dB for the
        /// applicable MSG types.
        /// </summary>
        public bool DoesFeedbackPotentialExistForPreset(int presetIndex)
        {
            if (!IsPresetCapableOfProducingFeedback(presetIndex))
            {
                return false;
            }

            // While a transaction is open, this preset's caches are dropped, so the channel map is
            // rebuilt from the current model instead of being read from a cached result.
            if (_modelChangedEventSuppressor.TransactionCurrentlyInProgress)
            {
                ClearPotentialFeedbackCache(presetIndex);
                ClearVerySoftCache(presetIndex);
            }

            // May return the cached channel map for this preset; null is tested as well as an
            // empty map.
            var channelFoo = GetChannelsWithPotentialFeedback(presetIndex);
            return channelFoo != null && channelFoo.Count > 0;
        }

        /// <summary>
        /// The plain existence check is returned unless mid-frequency management would be enabled.
        /// In that case the result is recomputed using the fill MSG type for each applicable mic
        /// source.
        /// </summary>
        public bool ShouldReduceGainForPreset(int presetIndex)
        {
            // Computed first, so the transaction cache clearing inside
            // DoesFeedbackPotentialExistForPreset runs before either branch.
            bool possibleToReduce = DoesFeedbackPotentialExistForPreset(presetIndex);
            if (!ShouldEnableMidFrequencyManagementForPreset(presetIndex))
            {
                return possibleToReduce;
            }

            // Remove any MaxStableGainTypes that do not have a correspond Fill MSG,
            // because even if there is an override, it will not be applied to any stimuli
            var applicableMsgTypes = _maxStableGainService.GetApplicableMaxStableGainTypes(presetIndex)
                .Select(x => MaxStableGainType.GetType(x.MicSource, null, true))
                .ToList();
            // Passing an override makes GetChannelsWithPotentialFeedback skip both the cache read
            // and the cache write, so this result never replaces the preset's cached channel map.
            var newChannelsWithFeedback = GetChannelsWithPotentialFeedback(presetIndex, applicableMsgTypes);
            return newChannelsWithFeedback != null && newChannelsWithFeedback.Count > 0;
        }

        /// <summary>
        /// Returns false at once when the adjustment is missing or disabled, when it is already on,
        /// when the feedback canceller is off, or when the preset cannot feed back. Otherwise it
        /// returns true only if some applicable MSG type has a threat in an MFM channel and its
        /// fill type shows less total potential.
        /// </summary>
        public bool ShouldEnableMidFrequencyManagementForPreset(int presetIndex)
        {
            var fbcFeature = (_feedbackCancellationFeature as IHasFeaturePresets<IFeedbackCancellationFeaturePreset>);
            var midFrequencyManagementAdjustment = fbcFeature?.FeaturePresets[presetIndex]?.MidFrequencyManagementEnabled;

            var shouldEnableMidFrequencyManagement = false;
            if (midFrequencyManagementAdjustment == null
                || !midFrequencyManagementAdjustment.Enabled
                || midFrequencyManagementAdjustment.Position
                || !IsFeedbackCancellerEnabled(presetIndex)
                || !IsPresetCapableOfProducingFeedback(presetIndex))
            {
                return shouldEnableMidFrequencyManagement;
            }

            // Frequency bands checked for a threat; a tone counts inside a band when its frequency
            // lies between LowFrequency and HighFrequency inclusive.
            var mfmChannels = _maxStableGainService.MidFrequencyManagementProductChannels;

            foreach (var kvp in GetApplicableFeedbackPotentialSpectrums(presetIndex))
            {
                // Is there a feedback threat in the surrounding channel
                var activeMsgSpectrum = kvp.Value;

                bool isThreatInSurroundingChannel = false;

                foreach (var mfmChannel in mfmChannels)
                {
                    // Example: potentials of -8 and -5 inside a band give a threat, because -5 >=
                    // -6.
                    if (activeMsgSpectrum
                        .Where(s => s.Key >= mfmChannel.LowFrequency && s.Key <= mfmChannel.HighFrequency)
                        .Select(s => s.Value)
                        .Any(l => l >= LimitForSufficientGainMargin))
                    {
                        isThreatInSurroundingChannel = true;
                        break;
                    }
                }

                if (isThreatInSurroundingChannel)
                {
                    // There is a threat in the surrounding channels

                    var fillMsgType = MaxStableGainType.GetType(kvp.Key.MicSource, null, true);
                    // The fill variant of the same mic source is converted to potential in the
                    // same way as the active one.
                    var s = GetFeedbackPotentialSpectrumForType(fillMsgType, presetIndex);

                    // A fill spectrum that is missing leaves the loop to try the next type. A fill
                    // Sum() below the active Sum() returns true, for example 10 against 14.
                    if (s != null && s.Sum() < activeMsgSpectrum.Sum())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false when the mask adjustment is missing, disabled or already active, or when
        /// the preset cannot feed back. Otherwise it returns true as soon as any applicable
        /// potential spectrum has a low-index tone at or above -6.
        /// </summary>
        public bool ShouldEnableFastCompressorChannelMaskForPreset(int presetIndex)
        {
            var mecoFeature = (_mecoFeature as IHasFeaturePresets<IMecoFeaturePreset>);
            var fastCompressorMaskAdjustment = mecoFeature?.FeaturePresets[presetIndex]?.IsFastCompressorChannelMaskActive;
            
            var shouldEnableFastCompressorChannelMask = false;
            if (fastCompressorMaskAdjustment == null
                || !fastCompressorMaskAdjustment.Enabled
                || fastCompressorMaskAdjustment.Position
                || !IsPresetCapableOfProducingFeedback(presetIndex))
            {
                return shouldEnableFastCompressorChannelMask;
            }

            // Only the first five tones are examined, or fewer when there are fewer MECO channels:
            // with 3 channels the limit is 3.
            var limit = Math.Min(5, _channelConfiguration.MecoProductChannels.Count);
            var msgsToEvaluate = GetApplicableFeedbackPotentialSpectrums(presetIndex).Values;
            foreach (var msgContents in msgsToEvaluate)
            {
                // Each potential spectrum here has been reduced to one tone per MECO channel by
                // FilterSpectrumToProductChannels, so index i walks those per-channel tones.
                for (int i = 0; i < limit; i ++)
                {
                    var level = msgContents.Tones[i].Level;
                    if (level >= LimitForSufficientGainMargin) // Max stable gain is within 6 dB full-on gain
                    {
                        return true;
                    }
                }
            }

            return shouldEnableFastCompressorChannelMask;
        }

        /// <summary>
        /// Does nothing without the feedback cancellation feature or when both flags are false. The
        /// mask is reset to off first, and afterwards each setting is switched on only if its
        /// Should... check passes and the feedback canceller is Initialized.
        /// </summary>
        public void CalculateGainMarginImpactedSettingsForPreset(int presetIndex, bool calculateMidFrequencyManagement = true, bool calculateFastCompressorChannelMask = true)
        {
            var shouldCalculate = calculateMidFrequencyManagement || calculateFastCompressorChannelMask;
            if (_feedbackCancellationFeature == null || !shouldCalculate)
            {
                return;
            }

            if (_modelChangedEventSuppressor.TransactionCurrentlyInProgress)
            {
                ClearPotentialFeedbackCache(presetIndex);
                ClearVerySoftCache(presetIndex);
            }
            
            var fbcInitializationState = _feedbackCancellationFeature.FeedbackCancellerInitializationState;

            // A null expression in a using statement is allowed, and Dispose is then simply
            // skipped, so the scope still runs when adaptive tuning is absent.
            using (_adaptiveTuningFeature?.SuppressAdaptiveTuning())
            {
                if (calculateFastCompressorChannelMask)
                {
                    var fastCompressorMaskAdjustment = _mecoFeature.FeaturePresets[presetIndex].IsFastCompressorChannelMaskActive;
                    // Resetting to false is needed because
                    // ShouldEnableFastCompressorChannelMaskForPreset returns false whenever the
                    // mask is already on, which would stop it from being re-evaluated.
                    fastCompressorMaskAdjustment?.TrySetPosition(false);
                }

                // Mid-frequency management is only ever switched on here and is never reset to
                // off.
                if (fbcInitializationState == FeedbackCancellerInitializationState.Initialized && calculateMidFrequencyManagement)
                {
                    var fbcPreset = _feedbackCancellationFeature.FeaturePresets[presetIndex];
                    if (ShouldEnableMidFrequencyManagementForPreset(presetIndex))
                    {
                        var midFrequencyManagementEnabled = fbcPreset.MidFrequencyManagementEnabled;
                        midFrequencyManagementEnabled?.TrySetPosition(true);
                    }
                }

                if (fbcInitializationState == FeedbackCancellerInitializationState.Initialized && calculateFastCompressorChannelMask)
                {
                    var mecoPreset = _mecoFeature.FeaturePresets[presetIndex];
                    if (ShouldEnableFastCompressorChannelMaskForPreset(presetIndex))
                    {
                        var fastCompressorMaskAdjustment = mecoPreset.IsFastCompressorChannelMaskActive;
                        fastCompressorMaskAdjustment?.TrySetPosition(true);
                    }
                }
            }

            // Runs after the suppression scope is disposed, so adaptive tuning is refreshed once
            // with the final settings.
            _adaptiveTuningFeature?.UpdateAdaptiveTuningValues();
        }

        /// <summary>
        /// Uses the default flags, so both settings are evaluated for each fitting preset.
        /// </summary>
        public void CalculateGainMarginImpactedSettingsForAllFittingPresets()
        {
            foreach (var presetIndex in _presetConfiguration.FittingPresets)
            {
                CalculateGainMarginImpactedSettingsForPreset(presetIndex);
            }
        }

        /// <summary>
        /// Greedy loop: it lowers the soft-gain position of the channel with the largest potential
        /// by one step, recomputes, and repeats until no channel that can still move down has
        /// potential, or 1000 steps are reached. It returns the number of steps taken.
        /// </summary>
        public int MoveChannelsBelowMaxStableGain(int presetIndex)
        {
            var mecoAdjustments = _mecoFeature.FeaturePresets[presetIndex].UnconstrainedGainSoft;
            // Both caches must be cleared before each recompute; otherwise the cached channel map
            // would come back unchanged and the same channel would be stepped down again.
            ClearVerySoftCache(presetIndex);
            ClearPotentialFeedbackCache(presetIndex);
            var problemChannels = GetChannelsWithPotentialFeedback(presetIndex);
            FilterOutChannelsThatCannotMoveDown(ref problemChannels, mecoAdjustments);

            var totalAttempts = 0;
            const int kMaxAttempts = 1000; // Large number in case a bug causes an infinite loop

            while (totalAttempts < kMaxAttempts)
            {
                if (problemChannels.Count == 0) break;
                // Example: potentials {3: 4.0, 5: 2.0} step channel 3 first, and channel 5 is
                // chosen only once channel 3 drops below channel 5 or leaves the map.
                var worstProblemChannel = problemChannels.OrderByDescending(x => x.Value).First();
                // Keys in the map are MECO channel indexes, which double as indexes into the
                // soft-gain adjustment list.
                mecoAdjustments[worstProblemChannel.Key].Position--;
                ClearVerySoftCache(presetIndex);
                ClearPotentialFeedbackCache(presetIndex);
                problemChannels = GetChannelsWithPotentialFeedback(presetIndex);
                FilterOutChannelsThatCannotMoveDown(ref problemChannels, mecoAdjustments);

                totalAttempts++;
            }

            return totalAttempts;
        }

        /// <summary>
        /// Uses the first applicable MSG type whose MicSource equals the requested directionality,
        /// and returns null when none matches or its spectrum is unavailable.
        /// </summary>
        public Spectrum GetFeedbackPotentialSpectrumForMode(MaxStableGainDirectionality maxStableGainDirectionality, int presetIndex)
        {
            var applicableTypes = _maxStableGainService.GetApplicableMaxStableGainTypes(presetIndex);
            var msgType = applicableTypes.FirstOrDefault(t => t.MicSource == maxStableGainDirectionality);

            if (msgType == null)
            {
                return null;
            }

            // The MSG spectrum is not adapted here; the soft response is adapted to this
            // spectrum's own definition inside the conversion instead.
            var msgSpectrum = _maxStableGainService.GetSpectrum(msgType, true, presetIndex, Coupler); 
            if (msgSpectrum != null)
            {
                return GetFeedbackPotentialSpectrumFromTwoCcMsgSpectrum(msgSpectrum, presetIndex);
            }

            return null;
        }

        /// <summary>
        /// A null MSG spectrum makes the conversion return null.
        /// </summary>
        public Spectrum GetFeedbackPotentialSpectrumForType(MaxStableGainType msgType, int presetIndex)
        {
            var msgSpectrum = _maxStableGainService.GetSpectrum(msgType, true, presetIndex, Coupler);
            return GetFeedbackPotentialSpectrumFromTwoCcMsgSpectrum(msgSpectrum, presetIndex);
        }

        public Spectrum GetHighestFeedbackPotentialSpectrum(int presetIndex)
        {
            if (!_maxStableGainService.AreSpectrumsAvailable())
            {
                return null;
            }

            Spectrum twoCcMsgSpectrum;
            // The cached value is the raw MSG spectrum, and potential is recomputed from it on
            // every call. The other getter below keeps its channel-filtered MSG in a separate
            // cache.
            if (_msgWithHighestFeedbackPotentialPerMemory.TryGetValue(presetIndex, out twoCcMsgSpectrum) == false)
            {
                MaxStableGainType msgType = GetMaxStableGainTypeWithHighestFeedbackPotential(presetIndex);
                if (msgType == null)
                {
                    return null;
                }

                twoCcMsgSpectrum = _maxStableGainService.GetSpectrum(msgType, true, presetIndex, Coupler);
                // A null spectrum from the service is cached as well, and it yields null on each
                // call until the caches are cleared.
                _msgWithHighestFeedbackPotentialPerMemory[presetIndex] = twoCcMsgSpectrum;
            }

            return GetFeedbackPotentialSpectrumFromTwoCcMsgSpectrum(twoCcMsgSpectrum, presetIndex);
        }

        /// <summary>
        /// Ranks each applicable type by the largest single level in its potential spectrum; for
        /// example, a type peaking at 7 beats one peaking at 3. Returns null when no potential
        /// spectrum is available.
        /// </summary>
        public MaxStableGainType GetMaxStableGainTypeWithHighestFeedbackPotential(int presetIndex)
        {
            var fairGainSpectrums = new Dictionary<MaxStableGainType, double>();
            foreach (var msgTypeAndSpectrum in GetApplicableFeedbackPotentialSpectrums(presetIndex))
            {
                fairGainSpectrums.Add(msgTypeAndSpectrum.Key, msgTypeAndSpectrum.Value.Levels.Max());
            }

            return fairGainSpectrums.Count == 0
                ? null
                : fairGainSpectrums.OrderByDescending(x => x.Value).First().Key;
        }

        public void OnDependenciesResolved()
        {
            // A change in MSG types clears the potential caches but leaves the soft-response cache
            // in place.
            _maxStableGainService.MaxStableGainTypesChanged += MaxStableGainService_MaxStableGainTypesChanged;

            if (_modelInputFbcMaxStableGain != null)
            {
                _modelInputFbcMaxStableGain.ModelChanged += ModelInputFbcMaxStableGain_ModelChanged;
            }

            if (_modelingResponseService != null)
            {
                _modelingResponseService.ModelChanged += ModelingResponseService_ModelChanged;
            }

            if (_feedbackCancellationFeature != null)
            {
                // Each iteration gets a fresh fbcPreset variable, so each handler clears the cache
                // for its own preset index.
                foreach (var fbcPreset in _feedbackCancellationFeature?.FeaturePresets)
                {
                    var fbcModeAdjustment = fbcPreset.FeedbackCancellationMode;
                    if (fbcModeAdjustment != null)
                    {
                        // A change in feedback-cancellation mode clears only the potential caches
                        // for that preset.
                        fbcModeAdjustment.PositionChanged += (sender, args) =>
                        {
                            ClearPotentialFeedbackCache(fbcPreset.PresetIndex);
                        };
                    }
                }
            }

            // Passes the channel-filtered MSG getter to adaptive tuning as a callback.
            _adaptiveTuningFeature?.UpdateGetMaxStableGainWithMostFeedbackPotentialSpectrumFunc(GetMaxStableGainSpectrumWithHighestFeedbackPotential);
        }
        #endregion

        #region Feedback Potential
        /// <summary>
        /// Returns null for a null MSG. Otherwise the soft response is adapted to the MSG's
        /// definition, the MSG is subtracted tone by tone, and the result is reduced to one rounded
        /// maximum per channel; soft 30 with MSG 27 gives 3.
        /// </summary>
        private Spectrum GetFeedbackPotentialSpectrumFromTwoCcMsgSpectrum(Spectrum maxStableGainSpectrum, int presetIndex)
        {
            if (maxStableGainSpectrum == null)
            {
                return null;
            }

            // Feedback potential = Very Soft gain - MSG
            var feedbackPotentialData = GetVerySoftSpectrum(presetIndex).AdaptWithInterpolation(maxStableGainSpectrum.Definition, InterpolationAlgorithm.Linear) - maxStableGainSpectrum;
            // Taking the channel maximum means tones of 3, 1 and -2 in one channel report 3.
            FilterSpectrumToProductChannels(ref feedbackPotentialData, presetIndex, FeedbackPotentialFilterFunc);
            return feedbackPotentialData;
        }

        /// <summary>
        /// Takes the same MSG type that GetHighestFeedbackPotentialSpectrum uses, but reduces its
        /// spectrum to the lowest value per channel and caches that filtered result. A null
        /// spectrum is returned without being cached.
        /// </summary>
        public Spectrum GetMaxStableGainSpectrumWithHighestFeedbackPotential(int presetIndex)
        {
            if (!_maxStableGainService.AreSpectrumsAvailable())
            {
                return null;
            }

            Spectrum twoCcMsgSpectrum;
            if (_filteredMsgWithHighestFeedbackPotentialPerMemory.TryGetValue(presetIndex, out twoCcMsgSpectrum) == false)
            {
                MaxStableGainType msgType = GetMaxStableGainTypeWithHighestFeedbackPotential(presetIndex);
                // As in GetHighestFeedbackPotentialSpectrum, returns null when no type applies
                // or its spectrum is missing.
                if (msgType == null)
                {
                    return null;
                }

                twoCcMsgSpectrum = _maxStableGainService.GetSpectrum(msgType, true, presetIndex, Coupler);
                if (twoCcMsgSpectrum == null)
                {
                    return null;
                }

                // Channels at or above the frequency translation limit hold 0 in the filtered MSG.
                FilterSpectrumToProductChannels(ref twoCcMsgSpectrum, presetIndex, MaxStableGainFilterFunc);
                _filteredMsgWithHighestFeedbackPotentialPerMemory[presetIndex] = twoCcMsgSpectrum;
            }

            return twoCcMsgSpectrum;
        }

        /// <summary>
        /// Builds the soft-input modeled response, in the 2cc coupler and dB SPL, once per preset
        /// and reuses it until ClearVerySoftCache removes it.
        /// </summary>
        private Spectrum GetVerySoftSpectrum(int presetIndex)
        {
            Spectrum verySoftSpectrum;
            if (_verySoftGainSpectrums.TryGetValue(presetIndex, out verySoftSpectrum) == false)
            {
                const int vsInputConditionIndex = (int)InputLevelCategory.Soft;
                // First throws InvalidOperationException if the modeled response holds no entry in
                // the Soft input category.
                verySoftSpectrum = _modelingResponseService
                    .GetModeledResponse(presetIndex, 
                                        new[] { vsInputConditionIndex }, 
                                        CouplerMode.TwoCc,
                                        LevelUnit.dBSPL,
                                        InputStimulusType.Data, 
                                        false)
                    .First(m => FittingSpectrum.GetInputLevelCategory(m.Key) == InputLevelCategory.Soft)
                    .Value
                    .AdaptWithInterpolation(_maxStableGainService.MaxStableGainSpectrumDefinition, InterpolationAlgorithm.Linear);
                _verySoftGainSpectrums[presetIndex] = verySoftSpectrum;
            }

            return verySoftSpectrum;
        }

        /// <summary>
        /// The cache is used only when no override types are given; a non-empty override always
        /// recomputes and leaves the cache as it was.
        /// </summary>
        private IDictionary<int, double> GetChannelsWithPotentialFeedback(int presetIndex, IEnumerable<MaxStableGainType> msgTypesOverride = null)
        {
            var specificMsgTypeChange = msgTypesOverride != null && msgTypesOverride.Any();

            if (_channelsWithPotentialFeedback.TryGetValue(presetIndex, out var channelsWithPotentialFeedback) && specificMsgTypeChange == false)
            {
                return channelsWithPotentialFeedback;
            }

            channelsWithPotentialFeedback = new Dictionary<int, double>();

            var msgSpectrums = GetApplicableFeedbackPotentialSpectrums(presetIndex, msgTypesOverride);

            var channels = _channelConfiguration.MecoProductChannels;

            foreach (var spectrum in msgSpectrums.Values)
            {
                if (spectrum == null)
                {
                    continue;
                }

                foreach (var tone in spectrum.Tones)
                {
                    // Filter all Tones that are above LimitForFeedbackPotential to their respective MECO profiles
                    int channelIndex = channels.IndexesWhere(x => tone.Frequency >= x.LowFrequency && tone.Frequency <= x.HighFrequency).FirstOrDefault();
                    if (tone.Level > LimitForFeedbackPotential)
                    {
                        // A channel seen for the first time reads as 0. Across MSG types, the
                        // larger level wins: 3 from one type and 5 from another store 5.
                        channelsWithPotentialFeedback.TryGetValue(channelIndex, out var previouslyStored);
                        channelsWithPotentialFeedback[channelIndex] = Math.Max(tone.Level, previouslyStored);
                    }
                }
            }

            if (specificMsgTypeChange == false)
            {
                _channelsWithPotentialFeedback[presetIndex] = channelsWithPotentialFeedback;  
            }

            return channelsWithPotentialFeedback;
        }

        /// <summary>
        /// Returns an empty dictionary when MSG spectra are unavailable. An override is used only
        /// when it has at least one type, and types whose MSG or potential spectrum is null are
        /// left out.
        /// </summary>
        private IDictionary<MaxStableGainType, Spectrum> GetApplicableFeedbackPotentialSpectrums(int presetIndex, IEnumerable<MaxStableGainType> msgTypesOverride = null)
        {
            var msgSpectrums = new Dictionary<MaxStableGainType, Spectrum>();

            if (!_maxStableGainService.AreSpectrumsAvailable())
            {
                return msgSpectrums;
            }

            // Add MSGs to the dictionary
            var definition = _maxStableGainService.MaxStableGainSpectrumDefinition;
            var msgTypes = (msgTypesOverride == null || !msgTypesOverride.Any())
                            ? _maxStableGainService.GetApplicableMaxStableGainTypes(presetIndex).ToList()
                            : msgTypesOverride;
            foreach (var msgType in msgTypes)
            {
                // Each MSG is adapted to the shared MSG definition before conversion, so all types
                // are compared on the same frequencies.
                var msgContents = _maxStableGainService.GetSpectrum(msgType, true, presetIndex, Coupler)?.AdaptWithInterpolation(definition, InterpolationAlgorithm.Linear);
                var potentialContents = GetFeedbackPotentialSpectrumFromTwoCcMsgSpectrum(msgContents, presetIndex);
                if (potentialContents != null)
                {
                    msgSpectrums.Add(msgType, potentialContents);
                }
            }

            return msgSpectrums;
        }

        /// <summary>
        /// Drops every channel whose next lower soft-gain position is absent from the position map
        /// or disabled, so the loop in MoveChannelsBelowMaxStableGain never steps to an invalid
        /// position.
        /// </summary>
        private static void FilterOutChannelsThatCannotMoveDown(ref IDictionary<int, double> channels, IReadOnlyList<IAdjustment<int>> mecoAdjustments)
        {
            // Removals go to a copy because the original dictionary is being enumerated; the copy
            // then replaces the caller's reference.
            var filteredDictionary = new Dictionary<int, double>(channels);
            foreach (var channelWithPotentialFeedback in channels)
            {
                var adjustment = mecoAdjustments[channelWithPotentialFeedback.Key];
                var nextPosition = adjustment.Position - 1;

                if (adjustment.PositionMap.ContainsPosition(nextPosition) == false ||
                    adjustment.PositionMap[nextPosition].Enabled == false)
                {
                    filteredDictionary.Remove(channelWithPotentialFeedback.Key);
                }
            }
            channels = filteredDictionary;
        }

        /// <summary>
        /// Turns any spectrum into one tone per MECO channel, keyed by DisplayCenterFrequency. Each
        /// channel's tones, bounds inclusive, go through the given function; an empty channel gives
        /// 0, and channels starting at or above the frequency translation limit are forced to 0.
        /// </summary>
        private void FilterSpectrumToProductChannels(ref Spectrum inputSpectrum, int presetIndex,
                               Func<IEnumerable<double>, double> perChannelFilterFunction)
        {
            var meco2FilteredSpecificTones = new Dictionary<int, double>();

            var maxFrequencyExclusive = GetFrequencyTranslationIgnoreLimit(presetIndex);

            foreach (var channel in _channelConfiguration.MecoProductChannels)
            {
                // With frequency translation on, a channel from 6000 Hz against a 6000 Hz limit is
                // excluded, because the limit is exclusive.
                if (channel.LowFrequency >= maxFrequencyExclusive)
                {
                    meco2FilteredSpecificTones.Add(channel.DisplayCenterFrequency, 0);
                    continue;
                }

                // DefaultIfEmpty(0) ensures the filter function always receives at least one
                // value.
                var valuesInChannel = inputSpectrum.Where(
                                        t => t.Key >= channel.LowFrequency && t.Key <= channel.HighFrequency)
                                    .Select(t => t.Value)
                                    .DefaultIfEmpty(0);
                var valueToUse = perChannelFilterFunction(valuesInChannel);

                // Rounds to whole numbers away from zero: 2.5 becomes 3 and -2.5 becomes -3.
                // Dictionary.Add throws if two channels share a DisplayCenterFrequency.
                meco2FilteredSpecificTones.Add(channel.DisplayCenterFrequency, Math.Round(valueToUse, 0, MidpointRounding.AwayFromZero));
            }

            inputSpectrum = new Spectrum(meco2FilteredSpecificTones.Values, new SpectrumDefinition(meco2FilteredSpecificTones.Keys));
        }

        // Returns in Hz - and the max number is Double.MaxValue
        private double GetFrequencyTranslationIgnoreLimit(int presetIndex)
        {
            double maxFrequencyExclusive = Double.MaxValue;
            if (_frequencyTranslationFeature != null)
            {
                // A missing enable adjustment counts as disabled through ??.
                bool frequencyTranslationEnabled = _frequencyTranslationFeature.FeaturePresets[presetIndex].IsFrequencyTranslationEnabled?.Position ?? false;
                if (frequencyTranslationEnabled && _frequencyTranslationModelingService != null)
                {
                    // Only used when translation is on and the modeling service exists; otherwise
                    // the returned limit excludes no channel.
                    maxFrequencyExclusive = _frequencyTranslationModelingService.IgnoreThisDspFrequencyAndAbove;
                }
            }

            return maxFrequencyExclusive;
        }

        // We should filter to the HIGHEST feedback potential in the MECO Channel - otherwise we could make the gain in a particular channel lower than
        // we need it to be to reach the neighboring channel's MSG.
        private double FeedbackPotentialFilterFunc(IEnumerable<double> valuesInChannel)
        {
            // The caller's DefaultIfEmpty guarantees a non-empty input, so Max does not throw.
            return valuesInChannel.Max();
        }

        // We should filter to the LOWEST MSG in the MECO Channel - otherwise unity gain could show up as having some Feedback Potential
        // since one of the MSGs in the channel is lower than unity.
        private double MaxStableGainFilterFunc(IEnumerable<double> valuesInChannel)
        {
            // Same guarantee as above: Min never sees an empty sequence.
            return valuesInChannel.Min();
        }
        #endregion

        #region Feature Checks
        /// <summary>
        /// Returns false when the feature is absent or no preset carries this PresetIndex;
        /// otherwise it reads the IsPresetEnabled position at FeaturePresets[presetIndex].
        /// </summary>
        private bool IsPresetEnabled(int presetIndex)
        {
            if (_presetEnabledFeature == null)
            {
                return false;
            }

            var presetIsTrulyEnabled = _presetEnabledFeature.FeaturePresets.Any(p => p.PresetIndex == presetIndex) &&
                              _presetEnabledFeature.FeaturePresets[presetIndex].IsPresetEnabled.Position;

            return presetIsTrulyEnabled;
        }

        /// <summary>
        /// Returns false when the adjustment is missing or set to Off, and true for any other mode.
        /// </summary>
        private bool IsFeedbackCancellerEnabled(int presetIndex)
        {
            var fbcFeature = (_feedbackCancellationFeature as IHasFeaturePresets<IFeedbackCancellationFeaturePreset>);
            var fbcModeAdjustment = fbcFeature?.FeaturePresets[presetIndex]?.FeedbackCancellationMode;

            if (fbcModeAdjustment == null
                || fbcModeAdjustment.Position == FeedbackCancellationMode.Off)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when the tinnitus stimulus is enabled and the microphone is muted; it
        /// returns false without the feature.
        /// </summary>
        private bool IsTinnitusEnabledAndMicrophoneOff(int presetIndex)
        {
            var tinnitusFeature = _tinnitusFeature as IHasFeaturePresets<ITinnitusFeaturePreset>;
            if (tinnitusFeature == null)
            {
                return false;
            }

            var tinnitusPreset = tinnitusFeature.FeaturePresets[presetIndex];
            return tinnitusPreset.IsStimulusEnabled() && tinnitusPreset.IsMicrophoneMuted.Position;
        }

        /// <summary>
        /// Returns true only for CrosBiCrosMode.Cros; other modes, or a missing feature, return
        /// false.
        /// </summary>
        private bool IsCrosFittingWithReceiverMicOff(int presetIndex)
        {
            var crosFeature = _crosFeature as IHasFeaturePresets<ICrosFeaturePreset>;
            if (crosFeature == null)
            {
                return false;
            }

            var cros = crosFeature.FeaturePresets[presetIndex];
            return cros.CrosBiCrosMode.Position == CrosBiCrosMode.Cros;
        }

        /// <summary>
        /// Returns false unless the environments feature exists, the preset is enabled, its
        /// environment is non-acoustic with no microphone, and an audio input preset exists. It
        /// then returns true for two cases.
        /// </summary>
        private bool IsPhoneRelatedPresetWithNoMic(int presetIndex)
        {
            var hasEnvironmentsFeature = _environmentsFeature as IHasFeaturePresets<IEnvironmentsFeaturePreset>;
            var environment = hasEnvironmentsFeature?.FeaturePresets[presetIndex]?.Environment?.Position;

            var hasAudioInputFeature = _audioInputFeature as IHasFeaturePresets<IAudioInputFeaturePreset>;
            var preset = hasAudioInputFeature?.FeaturePresets[presetIndex];

            if (_environmentsFeature == null || !IsPresetEnabled(presetIndex) ||
                environment == null || !environment.IsNonAcousticEnvironmentWithNoMicrophone || preset == null)
            {
                return false;
            }

            // Telecoil case: microphone attenuation set to MicrophoneOff is enough.
            if (environment.IsTelecoilEnvironment && preset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff)
            {
                return true;
            }
            // Streaming case: it needs both the ReceiverMicrophoneOff streaming mode and
            // MicrophoneOff attenuation.
            if (environment.IsReceiveStreaming)
            {
                if (preset.Ear2EarPhoneStreamingMode?.Position == PhoneStreamingMode.ReceiverMicrophoneOff)
                {
                    if (preset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion

        #region Cache Clearing
        /// <summary>
        /// Called with no index, so this handler passes null to ClearPotentialFeedbackCache.
        /// </summary>
        private void MaxStableGainService_MaxStableGainTypesChanged(object sender, EventArgs e)
        {
            ClearPotentialFeedbackCache();
        }

        private void ModelingResponseService_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // Special case - never clear these caches on RECT commands because they result in coupler pressure modeling which would
            // be affected by clearing these caches at that time
            if (e.ModelInputSource == MecoModelInputSource.RectCommand)
            {
                return;
            }

            // The preset index may be null, depending on the input source; both caches are cleared
            // with it.
            var presetIndex = e.ModelInputSource.ToOptionalPresetIndex();
            ClearVerySoftCache(presetIndex);
            ClearPotentialFeedbackCache(presetIndex);
        }

        /// <summary>
        /// Same rule as ModelingResponseService_ModelChanged, applied to changes in the FBC max
        /// stable gain model input.
        /// </summary>
        private void ModelInputFbcMaxStableGain_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // Special case - never clear these caches on RECT commands because they result in coupler pressure modeling which would
            // be affected by clearing these caches at that time
            if (e.ModelInputSource == MecoModelInputSource.RectCommand)
            {
                return;
            }

            var presetIndex = e.ModelInputSource.ToOptionalPresetIndex();
            ClearVerySoftCache(presetIndex);
            ClearPotentialFeedbackCache(presetIndex);
        }

        private void ClearVerySoftCache(int? presetIndex = null)
        {
            // The soft-response cache is cleared separately, because changes in MSG types and FBC
            // mode clear only the potential caches.
            _verySoftGainSpectrums.ClearCache(presetIndex);
        }

        private void ClearPotentialFeedbackCache(int? presetIndex = null)
        {
            // All three caches derive from the soft response and the MSG spectra, so they are
            // cleared together to keep any one of them from outliving the others.
            _channelsWithPotentialFeedback.ClearCache(presetIndex);
            _msgWithHighestFeedbackPotentialPerMemory.ClearCache(presetIndex);
            _filteredMsgWithHighestFeedbackPotentialPerMemory.ClearCache(presetIndex);
        }
        #endregion
    }
}
