/*
 * Computes maximum stable gain (MSG) curves for a preset, mic source and coupler mode from
 * acoustic model calculations, and keeps them in three caches. GetSpectrum sends mid-frequency
 * management types to a splice of their on and off curves and all other types to
 * GetSingleFbcModeSpectrum. That method takes an acoustic curve, interpolates it onto the model
 * input definition, subtracts fast compressor gain, takes the per-frequency maximum with the
 * FBC-off curve when the canceller is on, converts for Dc2cc and clamps to full-on gain when
 * asked. OnDependenciesResolved wires the events: model changes clear caches, and mid-frequency
 * management changes raise MaxStableGainTypesChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Services.RealEarModeling.InputStimulusProvider;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.Meco;
using Math = System.Math;
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation
{
    public class MaxStableGainService : IMaxStableGainService, IDependencyResolutionListener
    {
        /// <summary>
        /// Full-on gain curves keyed only by coupler mode and target definition; only
        /// ClearAllCachedData empties this cache.
        /// </summary>
        private readonly ConcurrentDictionary<(CouplerMode couplerMode, SpectrumDefinition spectrumDefinition), Spectrum> _fullOnGainSpectrums = new ConcurrentDictionary<(CouplerMode, SpectrumDefinition), Spectrum>();
        /// <summary>
        /// Finished MSG curves, outer key preset index, inner key type, coupler mode and full-on
        /// limit flag, so one preset's entries can be dropped alone.
        /// </summary>
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<MaxStableGainSpectrumKey, Spectrum>> _modeledMsgSpectrums = new ConcurrentDictionary<int, ConcurrentDictionary<MaxStableGainSpectrumKey, Spectrum>>();
        /// <summary>
        /// Raw acoustic MSG curves keyed by type; all six entries are filled together on first use
        /// after the cache is empty.
        /// </summary>
        private readonly ConcurrentDictionary<MaxStableGainType, Spectrum> _acousticModeledMsgSpectrums = new ConcurrentDictionary<MaxStableGainType, Spectrum>();

        [NeedsDependency] private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency] private readonly IInputStimulusProviderService _inputStimulusProviderService;
        [NeedsDependency] private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency] private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency] private readonly IModelCalculations _modelCalculations;
        [NeedsDependency] private readonly IChannelConfiguration _channelConfiguration;
        /// <summary>
        /// When this input is absent, AreSpectrumsAvailable returns false and every single-mode
        /// spectrum comes back null.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IModelInputFBCMaxStableGain _modelInputFbcMaxStableGain;
        [NeedsDependency] private readonly IModelSpectrumProvider _modelSpectrumProvider;
        [NeedsDependency] private readonly IMecoFeature _mecoFeature;
        [NeedsDependency] private readonly VirtualFitting.Features.Environments.IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency(Required = false)]
        private readonly VirtualFitting.Features.Directionality.IDirectionalityFeature _directionalityFeature;
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;

        /// <summary>
        /// All MSG curves are interpolated onto this definition before they are cached.
        /// </summary>
        public SpectrumDefinition MaxStableGainSpectrumDefinition => _modelSpectrumProvider.GetInputSpectrumDefinition();

        /// <summary>
        /// Raised when any FBC preset's mid-frequency management position or enabled state changes,
        /// because GetApplicableMaxStableGainTypes depends on both.
        /// </summary>
        public event EventHandler<EventArgs> MaxStableGainTypesChanged;

        private IEnumerable<IProductChannel> _midFrequencyManagementProductChannels;
        public IEnumerable<IProductChannel> MidFrequencyManagementProductChannels
        {
            // Built on first read through LazyInit; nothing in this class resets the field, so
            // later channel configuration changes are not picked up.
            get => LazyInit(ref _midFrequencyManagementProductChannels, () =>
            {
                // A Meco product channel qualifies when any of its firmware channel indexes is 3
                // or 4; for example, indexes {2,3} are kept and {5} is dropped.
                var validChannels = new int[] { 3, 4 };

                var productChannels = new List<IProductChannel>();

                foreach (var channel in _channelConfiguration.MecoProductChannels)
                {
                    if (channel.FirmwareChannelIndexes.Intersect(validChannels).Any())
                        productChannels.Add(channel);
                }

                return productChannels;
            });
        }

        /// <summary>
        /// A curve counts as present only if it is non-null and holds a value whose magnitude
        /// exceeds 1e-6, so all-zero curves read as unavailable.
        /// </summary>
        public bool AreSpectrumsAvailable()
        {
            if (_modelInputFbcMaxStableGain == null)
                return false;
            return CollectionContainsAnyData(_modelInputFbcMaxStableGain.DirOnMaxStableDigitalGainCurve)
                || CollectionContainsAnyData(_modelInputFbcMaxStableGain.DirOffMaxStableDigitalGainCurve)
                || CollectionContainsAnyData(_modelInputFbcMaxStableGain.DirOnHighFrequencyMaxStableDigitalGainCurve)
                || CollectionContainsAnyData(_modelInputFbcMaxStableGain.DirOffHighFrequencyMaxStableDigitalGainCurve)
                || CollectionContainsAnyData(_modelInputFbcMaxStableGain.OmniOnMaxStableDigitalGainCurve)
                || CollectionContainsAnyData(_modelInputFbcMaxStableGain.OmniOffMaxStableDigitalGainCurve);
        }

        public Spectrum GetSpectrum(MaxStableGainType maxStableGainType, bool fullOnGainLimit, int presetIndex, CouplerMode couplerMode)
        {

            // Mid-frequency types have no curve of their own; they are spliced from two
            // single-mode curves.
            if (maxStableGainType.IsMidFrequencyManagementType)
                return GetMidFrequencyManagementMaxStableGainSpectrum(maxStableGainType, fullOnGainLimit, presetIndex, couplerMode);
            return GetSingleFbcModeSpectrum(maxStableGainType, fullOnGainLimit, presetIndex, couplerMode);
        }

        public Spectrum GetMaxStableGainSpectrumForMode(MaxStableGainDirectionality directionalityMode, bool fullOnGainLimit, int presetIndex, CouplerMode couplerMode)
        {
            // Returns null when the preset does not list that mic source, for example Omni while
            // the directionality mode is fixed to Directional.
            var maxStableGainType = GetApplicableMaxStableGainTypes(presetIndex).FirstOrDefault(x => x.MicSource == directionalityMode);
            if (maxStableGainType == null)
                return null;
            return GetSpectrum(maxStableGainType, fullOnGainLimit, presetIndex, couplerMode);
        }

        /// <summary>
        /// The result holds one maximum per channel, but a channel with no spectrum frequency in
        /// its inclusive range is skipped, so list positions need not match channel positions.
        /// </summary>
        public IReadOnlyList<double> GetMaximumMaxStableGainValuesForProductChannels(Spectrum spectrum)
        {
            var list = new List<double>();
            foreach (var channel in _channelConfiguration.MecoProductChannels)
            {
                var channelFrequencies =
                    spectrum.Keys.Where(frequency => frequency >= channel.LowFrequency && frequency <= channel.HighFrequency).ToArray();
                if (channelFrequencies.Length == 0)
                    continue;

                // Holds a frequency key, not a position. With values 10, 14, 12 at 500, 1000, 1500
                // and a channel of 400–1200, it ends at 1000 and 14 is added. On ties the strict
                // comparison keeps the lower frequency.
                var maxIndex = channelFrequencies[0];
                foreach (var index in channelFrequencies.Skip(1))
                {
                    if (spectrum[maxIndex] < spectrum[index])
                        maxIndex = index;
                }

                list.Add(spectrum[maxIndex]);
            }
            return list.ToArray();
        }

        public Spectrum GetFullOnGainSpectrum(int presetIndex, CouplerMode couplerMode, SpectrumDefinition spectrumDefinition = null)
        {
            // Falls back to the modeled response definition when the caller gives none.
            if (spectrumDefinition == null)
                spectrumDefinition = _modelingResponseService.ModeledResponseSpectrumDefinition;

            if (!_fullOnGainSpectrums.TryGetValue((couplerMode, spectrumDefinition), out var fullOnGainSpectrum))
            {
                // presetIndex plays no part here, so every preset shares the same entry for a
                // coupler mode and definition.
                fullOnGainSpectrum = _modelingResponseService
                    .GetFullOnGainResponse(couplerMode)
                    .AdaptWithInterpolation(spectrumDefinition);
                _fullOnGainSpectrums[(couplerMode, spectrumDefinition)] = fullOnGainSpectrum;
            }

            return fullOnGainSpectrum;
        }

        /// <summary>
        /// Yields at most one entry each for Directional, Omni and Immersion. When mid-frequency
        /// management is enabled, each type is chosen by its on/off position; otherwise it is
        /// chosen by whether the canceller can be on.
        /// </summary>
        public IEnumerable<MaxStableGainType> GetApplicableMaxStableGainTypes(int presetIndex)
        {
            var maxStableGainTypes = new List<MaxStableGainType>();

            // Each preset indexer needs a valid presetIndex; an absent feature yields null
            // instead.
            var directionalityFeaturePreset = _directionalityFeature?.FeaturePresets[presetIndex];
            var feedbackCancellationMode = _feedbackCancellationFeature?.FeaturePresets[presetIndex].FeedbackCancellationMode.Position;
            var midFrequencyManagementEnabled = _feedbackCancellationFeature?.FeaturePresets[presetIndex].MidFrequencyManagementEnabled;
            // Enabled decides whether mid-frequency management types are used at all, and Position
            // picks their on or off variant.
            var midFrequencyManagementIsEnabled = midFrequencyManagementEnabled != null && midFrequencyManagementEnabled.Enabled;
            var midFrequencyManagementIsOn = midFrequencyManagementEnabled != null && midFrequencyManagementEnabled.Position;

            // FBC counts as available when the mode exists and is not Off; a missing feature
            // leaves it false.
            var canEnableFbc = feedbackCancellationMode != null && feedbackCancellationMode != FeedbackCancellationMode.Off;

            var noAdaptiveDirectionality = directionalityFeaturePreset?.DirectionalityMode == null;
            // Named for what it adds: a directional curve is included unless the mode is fixed to
            // omni, that is whenever the mode is absent or not Omni.
            var directionalOnly = noAdaptiveDirectionality || directionalityFeaturePreset.DirectionalityMode.Position != DirectionalityMode.Omni;
            // An omni curve is included only when a directionality mode exists and its position is
            // not Directional.
            var omniOnly = !noAdaptiveDirectionality && directionalityFeaturePreset.DirectionalityMode.Position != DirectionalityMode.Directional;
            // Immersion needs a directionality mode plus an immersion setting whose position is
            // true; a missing setting counts as off.
            var immersionIsOn = !noAdaptiveDirectionality && (directionalityFeaturePreset.IsImmersionDirectionalityEnabled?.Position ?? false);
            
            // Immersion replaces the directional curve rather than adding to it. With mode Omni
            // and immersion on, the list holds Omni and Immersion.
            if (directionalOnly && !immersionIsOn)
            {
                maxStableGainTypes.Add(!midFrequencyManagementIsEnabled
                    ? MaxStableGainType.GetType(MaxStableGainDirectionality.Directional, canEnableFbc)
                    : MaxStableGainType.GetType(MaxStableGainDirectionality.Directional, mfmEnabledState: midFrequencyManagementIsOn));
            }

            if (omniOnly)
            {
                maxStableGainTypes.Add(!midFrequencyManagementIsEnabled
                    ? MaxStableGainType.GetType(MaxStableGainDirectionality.Omni, canEnableFbc)
                    : MaxStableGainType.GetType(MaxStableGainDirectionality.Omni, mfmEnabledState: midFrequencyManagementIsOn));
            }

            if (immersionIsOn)
            {
                maxStableGainTypes.Add(!midFrequencyManagementIsEnabled
                    ? MaxStableGainType.GetType(MaxStableGainDirectionality.Immersion, canEnableFbc)
                    : MaxStableGainType.GetType(MaxStableGainDirectionality.Immersion, mfmEnabledState: midFrequencyManagementIsOn));
            }

            return maxStableGainTypes;
        }

        /// <summary>
        /// Until this runs, nothing clears the caches when models or presets change.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_modelInputFbcMaxStableGain != null)
                _modelInputFbcMaxStableGain.ModelChanged += ModelInputFbcMaxStableGain_ModelChanged;

            if (_modelingResponseService != null)
                _modelingResponseService.ModelChanged += ModelingResponseService_ModelChanged;

            foreach (var preset in _mecoFeature.FeaturePresets)
            {
                // Copied into a local so each handler keeps its own preset, not the loop variable.
                var presetIndex = preset.PresetIndex;

                // Changes to the fast compressor gain and to its channel mask both clear the
                // modeled cache for this preset only.
                if (preset.FastCompressorGain != null)
                    preset.FastCompressorGain.PositionChanged += (object obj, PositionChangedEventArgs<int> args) => FastCompressorGain_PositionChanged(presetIndex);

                if (preset.IsFastCompressorChannelMaskActive != null)
                    preset.IsFastCompressorChannelMaskActive.PositionChanged += (object obj, PositionChangedEventArgs<bool> args) => FastCompressorGain_PositionChanged(presetIndex);
            }
            
            // These handlers only raise MaxStableGainTypesChanged and clear no cache, because the
            // type is already part of each cache key.
            if (_feedbackCancellationFeature?.FeaturePresets != null)
            {
                foreach (var preset in _feedbackCancellationFeature.FeaturePresets)
                {
                    if (preset.MidFrequencyManagementEnabled != null)
                    {
                        preset.MidFrequencyManagementEnabled.PositionChanged +=
                            (obj, args) => MidFrequencyManagement_PositionChanged();
                        preset.MidFrequencyManagementEnabled.EnabledChanged +=
                            (obj, args) => MidFrequencyManagement_EnabledChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Any type outside the six keys below returns null, and so does the whole single-mode path
        /// for it.
        /// </summary>
        private Spectrum GetAcousticMaxStableGainSpectrum(MaxStableGainType msgType)
        {
            if (_acousticModeledMsgSpectrums.Count == 0)
            {
                var typesAndEarmoldOutputs = new Dictionary<MaxStableGainType, ModelCalculationType>
                {
                    [MaxStableGainType.OmniFbcOff] = ModelCalculationType.AcousticMaximumStableOmniFBCOff,
                    [MaxStableGainType.OmniFbcOn] = ModelCalculationType.AcousticMaximumStableOmniFBCOn,
                    [MaxStableGainType.DirectionalFbcOff] = ModelCalculationType.AcousticMaximumStableDirectionalFBCOff,
                    [MaxStableGainType.DirectionalFbcOn] = ModelCalculationType.AcousticMaximumStableDirectionalFBCOn,
                    [MaxStableGainType.HfDirectionalFbcOff] = ModelCalculationType.AcousticMaximumStableHighFrequencyDirectionalFBCOff,
                    [MaxStableGainType.HfDirectionalFbcOn] = ModelCalculationType.AcousticMaximumStableHighFrequencyDirectionalFBCOn,
                };

                foreach (var mapping in typesAndEarmoldOutputs)
                {
                    // Each calculation runs toward the ear with no input and the
                    // ProgramCalculation source, and it gets its own intermediate data.
                    var mc = _modelCalculations.GetModelCalculation(mapping.Value);
                    var intermediateData = new IntermediateModelData();
                    _acousticModeledMsgSpectrums[mapping.Key] = mc.ProcessTowardsEar(null, MecoModelInputSource.ProgramCalculation, ref intermediateData);
                }
            }
            // TryGetValue leaves msgResponse null for an unmapped type.
            _acousticModeledMsgSpectrums.TryGetValue(msgType, out var msgResponse);
            return msgResponse;
        }

        /// <summary>
        /// Returns the on curve as is when the type's mid-frequency management is on. Otherwise,
        /// values inside the band come from the off curve and the rest from the on curve. With
        /// channels 1000–2000 and 1800–3000, the band is 1000–3000: 500 and 4000 take on values and
        /// 1500 takes the off value.
        /// </summary>
        private Spectrum GetMidFrequencyManagementMaxStableGainSpectrum(MaxStableGainType maxStableGainType, bool fullOnGainLimit, int presetIndex, CouplerMode couplerMode)
        {
            if (maxStableGainType == null || !maxStableGainType.IsMidFrequencyManagementType)
                return null;

            // The on curve is needed in both branches, so it is built first.
            var mfmOnMsg = MaxStableGainType.GetType(maxStableGainType.MicSource, mfmEnabledState: true);
            var mfmOnSpectrum = GetSingleFbcModeSpectrum(mfmOnMsg, fullOnGainLimit, presetIndex, couplerMode);
            if (maxStableGainType.IsMidFrequencyManagementOn)
                return mfmOnSpectrum;

            var mfmOffMsg = MaxStableGainType.GetType(maxStableGainType.MicSource, mfmEnabledState: false);
            var mfmOffSpectrum = GetSingleFbcModeSpectrum(mfmOffMsg, fullOnGainLimit, presetIndex, couplerMode);
            if (mfmOnSpectrum == null || mfmOffSpectrum == null)
                return null;

            var definition = mfmOnSpectrum.Definition;

            var middleFrequencyManagementChannels = MidFrequencyManagementProductChannels;
            // Without mid-frequency management channels there is no band to splice, so null is
            // returned.
            if (middleFrequencyManagementChannels == null || middleFrequencyManagementChannels.Count() == 0)
                return null;

            // The band runs from the lowest LowFrequency to the highest HighFrequency, so any gap
            // between channels also takes off values.
            var mfmChannelMinimumFrequency = middleFrequencyManagementChannels.OrderBy(c => c.LowFrequency).First().LowFrequency;
            var mfmChannelMaximumFrequency = middleFrequencyManagementChannels.OrderByDescending(c => c.HighFrequency).First().HighFrequency;

            var msgSpectrumData = new List<double>();

            foreach (var frequency in definition.Frequencies)
            {
                if (frequency >= mfmChannelMinimumFrequency && frequency <= mfmChannelMaximumFrequency)
                    msgSpectrumData.Add(mfmOffSpectrum[frequency]);
                else
                    msgSpectrumData.Add(mfmOnSpectrum[frequency]);
            }

            return new Spectrum(msgSpectrumData, definition);
        }

        private Spectrum GetSingleFbcModeSpectrum(MaxStableGainType maxStableGainType, bool fullOnGainLimit, int presetIndex, CouplerMode couplerMode)
        {
            var msgSpectrum = GetAcousticMaxStableGainSpectrum(maxStableGainType);
            // Availability is checked before the cache lookup, so cached curves are hidden as soon
            // as the FBC inputs read as empty.
            if (!AreSpectrumsAvailable() || msgSpectrum == null || msgSpectrum.Count == 0)
                return null;

            // The per-preset dictionary is created lazily, on first request for that preset.
            if (!_modeledMsgSpectrums.TryGetValue(presetIndex, out var modeledMsgSpectrums))
            {
                modeledMsgSpectrums = new ConcurrentDictionary<MaxStableGainSpectrumKey, Spectrum>();
                _modeledMsgSpectrums[presetIndex] = modeledMsgSpectrums;
            }

            var spectrumKey = new MaxStableGainSpectrumKey(maxStableGainType, couplerMode, fullOnGainLimit);
            if (modeledMsgSpectrums.TryGetValue(spectrumKey, out var existingSpectrum))
                return existingSpectrum;

            // Fast compressor gain is subtracted from the MSG curve; for example, 30 minus 5 gives
            // 25 at that frequency.
            var fastCompressorGain = GetFastCompressorGain(presetIndex, MaxStableGainSpectrumDefinition);

            msgSpectrum = msgSpectrum.AdaptWithInterpolation(MaxStableGainSpectrumDefinition);
            msgSpectrum -= fastCompressorGain;

            // With the canceller on, each frequency keeps the larger of the FBC-on and FBC-off
            // values; for example, 20 and 24 give 24.
            if (maxStableGainType.IsFeedbackCancellerOn)
            {
                var fbcOffMsg = MaxStableGainType.GetType(maxStableGainType.MicSource, fbcEnabledState: false);

                // Reads the acoustic cache directly, which the call above has just filled; a type
                // with no FBC-off entry makes the whole result null.
                if (!_acousticModeledMsgSpectrums.TryGetValue(fbcOffMsg, out var fbcOffSpectrum))
                    return null;

                fbcOffSpectrum = fbcOffSpectrum.AdaptWithInterpolation(MaxStableGainSpectrumDefinition);
                fbcOffSpectrum -= fastCompressorGain;
                msgSpectrum = Spectrum.SelectMaxValues(msgSpectrum, fbcOffSpectrum);
            }

            // For Dc2cc, the curve is wrapped as a fitting spectrum with a Rainier stimulus at
            // level argument 50 and converted to real-ear insertion gain with the current fitting
            // formula.
            if (couplerMode == CouplerMode.Dc2cc)
            {
                var inputSpectrum = _inputStimulusProviderService.GetAcousticInputStimulus(50, InputStimulusType.Rainier, msgSpectrum.Definition, Bandwidth.Full);
                var dc2CCData = new FittingSpectrum(msgSpectrum, Bandwidth.Full, inputSpectrum, 50);
                var calc = _acousticViewConversionService.ConvertToRealEarInsertionGain(
                    dc2CCData, _fittingConfigurationFeature.FittingFormula.Position, false, null);
                msgSpectrum = calc.GetOutputSpectrum();
            }

            // Values above the full-on limit are replaced by the limit, and the rest are floored
            // at zero. With a limit of 40, 45 becomes 40, -3 becomes 0 and 12 stays 12.
            if (fullOnGainLimit)
            {
                var fullOnSpectrumLimit = GetFullOnGainSpectrum(presetIndex, couplerMode, MaxStableGainSpectrumDefinition);
                msgSpectrum = new Spectrum(msgSpectrum.Select(t => (t.Value > fullOnSpectrumLimit[t.Key]) ? fullOnSpectrumLimit[t.Key] : Math.Max(0.0, t.Value)).ToList(),
                    MaxStableGainSpectrumDefinition);
            }

            // Stored only after every step, which is why the key carries the coupler mode and the
            // full-on flag.
            modeledMsgSpectrums[spectrumKey] = msgSpectrum;
            return msgSpectrum;
        }

        /// <summary>
        /// Returns a zero spectrum when the preset's environment is disabled or no fast compressor
        /// gain is provided. Otherwise the Meco gain, given on the MECO definition, is interpolated
        /// onto the requested one.
        /// </summary>
        private Spectrum GetFastCompressorGain(int presetIndex, SpectrumDefinition spectrumDefinition)
        {
            var disabled = (_environmentsFeature.FeaturePresets[presetIndex]?.Environment?.Position.IsDisabledEnvironment ?? false);
            if (disabled)
                return new Spectrum(0.0, spectrumDefinition);

            var mecoFeaturePreset = _mecoFeature.FeaturePresets[presetIndex];
            var noiseChannelGainProvided = mecoFeaturePreset.GetGainProvidedByFastCompressor();
            if (noiseChannelGainProvided != null)
            {
                var fastCompressorSpectrum = new Spectrum(noiseChannelGainProvided, _modelSpectrumProvider.GetMECOSpectrumDefinition());
                return fastCompressorSpectrum.AdaptWithInterpolation(spectrumDefinition);
            }

            return new Spectrum(0.0, spectrumDefinition);
        }

        private void FastCompressorGain_PositionChanged(int presetIndex)
        {
            ClearModeledMaxStableGainCache(presetIndex);
        }

        private void ModelingResponseService_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // Changes from the ProgramCalculation source are ignored; others clear the full-on,
            // acoustic and modeled caches for the mapped preset.
            if (e.ModelInputSource == MecoModelInputSource.ProgramCalculation)
                return;

            var presetIndex = e.ModelInputSource.ToOptionalPresetIndex();
            ClearAllCachedData(presetIndex);
        }

        private void ModelInputFbcMaxStableGain_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // The full-on cache is kept here, since it is built from the modeling response service
            // rather than from this model.
            if (e.ModelInputSource == MecoModelInputSource.ProgramCalculation)
                return;

            var presetIndex = e.ModelInputSource.ToOptionalPresetIndex();
            ClearAcousticMaxStableGainCache();
            ClearModeledMaxStableGainCache(presetIndex);
        }

        /// <summary>
        /// Only the set of applicable types changes, so no cache is cleared.
        /// </summary>
        private void MidFrequencyManagement_PositionChanged()
        {
            MaxStableGainTypesChanged?.Invoke(this, new EventArgs());
        }

        private void MidFrequencyManagement_EnabledChanged()
        {
            MaxStableGainTypesChanged?.Invoke(this, new EventArgs());
        }

        private void ClearModeledMaxStableGainCache(int? presetIndex)
        {
            // presetIndex is passed through to ClearCache unchanged, including null.
            _modeledMsgSpectrums.ClearCache(presetIndex);
        }

        private void ClearAcousticMaxStableGainCache()
        {
            _acousticModeledMsgSpectrums.Clear();
        }

        private void ClearFullOnGainCache()
        {
            _fullOnGainSpectrums.Clear();
        }

        /// <summary>
        /// Used when the modeling response changes, because full-on, acoustic and modeled curves
        /// all depend on it.
        /// </summary>
        private void ClearAllCachedData(int? presetIndex)
        {
            ClearFullOnGainCache();
            ClearAcousticMaxStableGainCache();
            ClearModeledMaxStableGainCache(presetIndex);
        }

        /// <summary>
        /// Returns false for null or when every value lies within 1e-6 of zero; for example, {0,
        /// 0.0000005} gives false and {0, -0.3} gives true.
        /// </summary>
        private static bool CollectionContainsAnyData(IReadOnlyCollection<double> data)
        {
            if (data == null)
                return false;

            return data.Any(i => Math.Abs(i) > 0.000001);
        }
    }
}
