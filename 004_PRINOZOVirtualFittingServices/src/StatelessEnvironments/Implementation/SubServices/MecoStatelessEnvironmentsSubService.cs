/*
 * Applies per-environment MECO gain offsets to a preset's parameter values, then recomputes the
 * parameters that depend on those gains. FetchPositionMaps loads position maps from the "MECO"
 * feature data into instance fields. GetParametersToRead and ApplyEnvironmentToParameters then
 * read those fields, so FetchPositionMaps must run before them for the same source preset. Gains
 * are either shifted and bounded per firmware channel or handed to MecoGainCompressionRules.
 * Maximum applied volume and compression ratio 3 are then derived from the new gains, and fast
 * compressor and expansion positions are set depending on the environment. Parameter identifier
 * providers are cached per preset index for the life of the instance.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using System.Collections.Concurrent;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Meco.Factory;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Services.Environments.Implementation.SubServices;

namespace PRINOZO.VirtualFitting.Services.StatelessEnvironments.Implementation.SubServices
{
    /// <summary>
    /// This sub-service is responsible for populating MECO environments by applying MECO
    /// gain offsets to the control parameters of the MECO environment presets
    /// </summary>
    public class MecoStatelessEnvironmentsSubService : IStatelessEnvironmentsSubService
    {
        /// <summary>
        /// Key of the entry in the feature data dictionary; when it is absent, FetchPositionMaps
        /// nulls the maps and returns.
        /// </summary>
        private const string _featureDataKey = "MECO";

        /// <summary>
        /// Falls back to PositionMapFactory.Common when the constructor gets no override.
        /// </summary>
        private readonly IPositionMapFactory _positionMapFactory;

        /// <summary>
        /// True once the fast compressor map's virtual kneepoint identifiers have been replaced by
        /// the real ones. FetchPositionMaps resets it whenever it reloads the map, so the
        /// replacement runs at most once per fetch.
        /// </summary>
        private bool _isFastCompressorPositionMapFullyFetched;
        /// <summary>
        /// Set by FetchPositionMaps and later rebuilt by FillFastCompressorGainPositionMapInfo;
        /// when null, the fast compressor steps are skipped.
        /// </summary>
        private IPositionMap<int> _fastCompressorPositionMap;
        /// <summary>
        /// Used only to write a false mask value; a null map skips that step.
        /// </summary>
        private IPositionMap<bool> _isFastCompressorChannelMaskEnabledPositionMap;
        /// <summary>
        /// Its position span times the dB step sets each channel's lowest allowed gain, and it is
        /// passed to the compression rules.
        /// </summary>
        private IPositionMap<int> _gainsPositionMap;
        /// <summary>
        /// Expansion map variant with separate telecoil values; updated independently of the plain
        /// expansion map.
        /// </summary>
        private IPositionMap<int> _privateExpansionWithTelecoilPositionMap;
        private IPositionMap<int> _privateExpansionPositionMap;

        /// <summary>
        /// Keyed only by preset index, so one provider per preset is reused across calls regardless
        /// of the configuration key passed later.
        /// </summary>
        private readonly ConcurrentDictionary<int, MecoFeaturePresetParameterIdentifierProvider> _mecoParameterIdentifierProviderCache;
        private readonly IMecoGainOffsetDataProvider _mecoGainOffsetDataProvider;

        /// <summary>
        /// Either 1 or 2 dB, chosen by useOneDecibelStepSize; it scales both the minimum gain and
        /// the gains map.
        /// </summary>
        private readonly int _changeInDbPerGainPosition;
        /// <summary>
        /// Either 7.5 or 3.0, passed to MecoGainCompressionRules as its compression cap.
        /// </summary>
        private readonly double _maxCompressionRatio;
        /// <summary>
        /// Every argument is optional; a null factory or offset provider falls back to the shared
        /// default.
        /// </summary>
        public MecoStatelessEnvironmentsSubService
            (IPositionMapFactory positionMapFactoryOverride = null,
            bool useOneDecibelStepSize = false,
            bool useHighCompressionRatio = false,
            IMecoGainOffsetDataProvider mecoGainOffsetDataProviderOverride = null)
        {
            _changeInDbPerGainPosition = useOneDecibelStepSize ? 1 : 2;
            _maxCompressionRatio = useHighCompressionRatio ? 7.5 : 3.0;
            _positionMapFactory = positionMapFactoryOverride ?? PositionMapFactory.Common;

            _mecoParameterIdentifierProviderCache = new ConcurrentDictionary<int, MecoFeaturePresetParameterIdentifierProvider>();
            _mecoGainOffsetDataProvider = mecoGainOffsetDataProviderOverride ?? new MecoGainOffsetDataProvider();
        }

        /// <summary>
        /// Lists the parameters that must be read from the source preset before an environment is
        /// applied. FillFastCompressorGainPositionMapInfo runs first so that the fast compressor
        /// map already holds real identifiers when AddIfSupported collects them.
        /// </summary>
        public IReadOnlyCollection<ParameterIdentifier> GetParametersToRead(
                TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
                Common.DataAccess.RepositoryContainer dataAccess,
                EnvironmentName environmentName,
                int sourcePresetIndex,
                string sourcePresetContext,
                IList<string> contextsToRemove)
        {
            var mecoParameterIdentifierProvider = GetMecoParameterIdentifierProvider(hearingAidConfigurationKey, dataAccess, sourcePresetIndex);
            FillFastCompressorGainPositionMapInfo(hearingAidConfigurationKey, dataAccess, sourcePresetIndex);

            var parameterIdentifiers = new List<ParameterIdentifier>();
            // For an unsupported environment the list stays empty, although the provider is still
            // created and cached above.
            if (StatelessEnvironmentsService.EnvironmentIsSupported(environmentName))
            {
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.GainAtThresholdKneepoint1Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.GainAtThresholdKneepoint2Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.GainAtThresholdKneepoint3Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.ThresholdKneepoint1Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.ThresholdKneepoint2Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.ThresholdKneepoint3Parameter);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.MaximumAppliedVolume);
                parameterIdentifiers.Add(mecoParameterIdentifierProvider.CompressionRatio3Parameter);

                // The equalizer slider gain is read only when the provider gives it a non-empty
                // name.
                if (!string.IsNullOrEmpty(mecoParameterIdentifierProvider.EqualizerSliderGainParameter.Name))
                {
                    parameterIdentifiers.Add(mecoParameterIdentifierProvider.EqualizerSliderGainParameter);
                }

                parameterIdentifiers.Add(mecoParameterIdentifierProvider.MaxOutputParameter);

                // Position map identifiers are filtered: contexts listed in contextsToRemove and
                // names starting with '#' are left out.
                parameterIdentifiers.AddIfSupported(_fastCompressorPositionMap, contextsToRemove);
                parameterIdentifiers.AddIfSupported(_isFastCompressorChannelMaskEnabledPositionMap, contextsToRemove);
                parameterIdentifiers.AddIfSupported(_privateExpansionPositionMap, contextsToRemove);
                parameterIdentifiers.AddIfSupported(_privateExpansionWithTelecoilPositionMap, contextsToRemove);
            }

            return parameterIdentifiers;
        }


        /// <summary>
        /// Edits destinationParameterValues for the destination preset. A null or empty offset set
        /// leaves every value untouched, including the derived ones below.
        /// </summary>
        public void ApplyEnvironmentToParameters(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            EnvironmentName environmentName,
            int destinationPresetIndex,
            string destinationPresetContext,
            TeldeLia.Definition.ProductStructures.IHearingAidConfiguration hearingAidConfiguration)
        {
            var offsetData = _mecoGainOffsetDataProvider.GetOffsets(environmentName, hearingAidConfiguration.Tier);
            var hasOffsetData = (offsetData != null) && offsetData.Any();
            if (hasOffsetData)
            {
                // The offset provider decides per environment whether the offsets go through the
                // compression rules or are added directly.
                if (_mecoGainOffsetDataProvider.OffsetsModifyCompression(environmentName))
                {
                    ApplyCompressionRestrictedMecoOffsets(offsetData, hearingAidConfigurationKey, dataAccess, destinationParameterValues, destinationPresetIndex,
                        hearingAidConfiguration);
                }
                else
                {
                    ApplyOffsetsWithoutCompressionConstraints(offsetData, hearingAidConfigurationKey, dataAccess, destinationParameterValues, destinationPresetIndex,
                        hearingAidConfiguration);
                }

                // Both derived parameters are computed from the gains just changed, so they must
                // follow the offset step; swapping the order would derive them from stale gains.
                UpdateMaximumAppliedVolume(hearingAidConfigurationKey, dataAccess, destinationParameterValues, destinationPresetIndex, hearingAidConfiguration);
                UpdateCompressionRatio3(hearingAidConfigurationKey, dataAccess, destinationParameterValues, destinationPresetIndex);

                // MaskMode keeps its fast compressor strength and channel mask as they were.
                if (environmentName != EnvironmentName.MaskMode)
                {
                    // changes to the compression ratios require a recomputation of the expected position maps for fast compressor and expansion.
                    FillFastCompressorGainPositionMapInfo(hearingAidConfigurationKey, dataAccess, destinationPresetIndex);
                    // Targets position 2 when present, otherwise the highest enabled position.
                    UpdateFastCompressorStrength(destinationParameterValues, destinationPresetContext, destinationPresetIndex);
                    UpdateFastCompressorChannelMask(destinationParameterValues, destinationPresetContext, destinationPresetIndex);
                }

                if (environmentName == EnvironmentName.Theatre)
                {
                    // Theatre forces position 0 on both expansion maps; the other environments
                    // leave expansion unchanged.
                    var desiredExpansionStrength = 0;
                    UpdateExpansionStrength(desiredExpansionStrength, destinationParameterValues, destinationPresetContext, destinationPresetIndex);
                }
            }
        }

        /// <summary>
        /// Reads the per-firmware-channel maximum MECO gains from the matrix repository for the
        /// configuration's default firmware configuration version. These are the upper bound for
        /// gains and the reference for the maximum applied volume.
        /// </summary>
        private static IReadOnlyList<double> GetMaxChannelGainValues(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            TeldeLia.Definition.ProductStructures.IHearingAidConfiguration hearingAidConfiguration)
        {
            var firmwareConfigVersion = hearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(dataAccess);
            var matrix = dataAccess.GetRepository<TeldeLia.DataAccess.IMatrixDefiningParameterValuesProvider>();
            return matrix.GetMaximumMecoGainParameterValues(hearingAidConfiguration, firmwareConfigVersion);
        }

        /// <summary>
        /// Lowers each maximum by the gains map span in dB. Example: ordered positions from -5 to 5
        /// give a span of 10; with a 2 dB step, a maximum of 30 gives a minimum of 10. The gains
        /// map is set only by FetchPositionMaps and is checked by ThrowIfNull here.
        /// </summary>
        private IReadOnlyList<double> GetMinChannelGainValues(IEnumerable<double> maxChannelGains)
        {
            _gainsPositionMap.ThrowIfNull(nameof(_gainsPositionMap));
            var positionMapRange = _gainsPositionMap.OrderedPositions.Last() - _gainsPositionMap.OrderedPositions.First();
            return new List<double>(maxChannelGains)
                .Select(x => x - (positionMapRange * _changeInDbPerGainPosition)).ToList();
        }

        private IMecoControlsParameterIdentifierProvider GetMecoParameterIdentifierProvider(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            int presetIndex)
        {
            // A cache hit returns the stored provider without checking the firmware platform
            // again.
            if (!_mecoParameterIdentifierProviderCache.TryGetValue(presetIndex, out var mecoParameterIdentifierProvider))
            {
                // The platform flag comes from the default firmware configuration version and is
                // fixed into the provider for this preset index.
                var isPiccoloPlatform = hearingAidConfigurationKey.GetDefaultFirmwareConfigurationVersion(dataAccess).FirmwarePlatform.IsPiccolo();
                mecoParameterIdentifierProvider = new MecoFeaturePresetParameterIdentifierProvider(isPiccoloPlatform, presetIndex);
                _mecoParameterIdentifierProviderCache[presetIndex] = mecoParameterIdentifierProvider;
            }

            return mecoParameterIdentifierProvider;
        }

        /// <summary>
        /// Adds the AllGains offset of each MECO product channel to all three kneepoint gains of
        /// every firmware channel it covers. Each result is bounded by LimitByBound to that
        /// channel's min and max. Other offset categories are ignored on this path.
        /// </summary>
        private void ApplyOffsetsWithoutCompressionConstraints(
            ReadOnlyDictionary<MecoGainOffsetCategory, int[]> offsetData,
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            int destinationPresetIndex,
            TeldeLia.Definition.ProductStructures.IHearingAidConfiguration hearingAidConfiguration)
        {
            var channelConfiguration = GetChannelConfiguration(hearingAidConfigurationKey, dataAccess);
            var maxChannelGains = GetMaxChannelGainValues(hearingAidConfigurationKey, dataAccess, hearingAidConfiguration);
            // The minimum gains depend on _gainsPositionMap, so this path needs FetchPositionMaps
            // to have found MECO data.
            var minChannelGains = GetMinChannelGainValues(maxChannelGains);
            var mecoControlsParameterIdProvider = GetMecoParameterIdentifierProvider(hearingAidConfigurationKey, dataAccess, destinationPresetIndex);

            // The three gain lists are changed element by element below, and the method writes
            // nothing else back.
            var gainOneParameterValues = destinationParameterValues[mecoControlsParameterIdProvider.GainAtThresholdKneepoint1Parameter] as List<double>;
            var gainTwoParameterValues = destinationParameterValues[mecoControlsParameterIdProvider.GainAtThresholdKneepoint2Parameter] as List<double>;
            var gainThreeParameterValues = destinationParameterValues[mecoControlsParameterIdProvider.GainAtThresholdKneepoint3Parameter] as List<double>;

            if ((offsetData != null) && offsetData.TryGetValue(MecoGainOffsetCategory.AllGains, out var allGainOffsets))
            {
                foreach (var productChannel in channelConfiguration.MecoProductChannels)
                {
                    // Offsets are indexed by product channel and gains by firmware channel. For
                    // example, product channel 1 covering firmware channels 2 and 3 adds
                    // allGainOffsets[1] to index 2 and index 3 of each gain list.
                    var offsetForChannel = allGainOffsets[productChannel.Index];
                    foreach (var ch in productChannel.FirmwareChannelIndexes)
                    {
                        var minVal = minChannelGains[ch];
                        var maxVal = maxChannelGains[ch];

                        gainOneParameterValues[ch] = (gainOneParameterValues[ch] + offsetForChannel).LimitByBound(minVal, maxVal);
                        gainTwoParameterValues[ch] = (gainTwoParameterValues[ch] + offsetForChannel).LimitByBound(minVal, maxVal);
                        gainThreeParameterValues[ch] = (gainThreeParameterValues[ch] + offsetForChannel).LimitByBound(minVal, maxVal);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the whole offset dictionary to MecoGainCompressionRules, together with the gains
        /// map, step size, compression cap, channel layout and maximum gains. No minimum gains are
        /// computed here; the rules object receives what it needs to bound the gains itself.
        /// </summary>
        private void ApplyCompressionRestrictedMecoOffsets(
            ReadOnlyDictionary<MecoGainOffsetCategory, int[]> offsetData,
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            int destinationPresetIndex,
            TeldeLia.Definition.ProductStructures.IHearingAidConfiguration hearingAidConfiguration)
        {
            var channelConfiguration = GetChannelConfiguration(hearingAidConfigurationKey, dataAccess);
            var maxChannelGains = GetMaxChannelGainValues(hearingAidConfigurationKey, dataAccess, hearingAidConfiguration);
            var mecoControlsParameterIdProvider = GetMecoParameterIdentifierProvider(hearingAidConfigurationKey, dataAccess, destinationPresetIndex);

            var mecoGainCompressionRules = new MecoGainCompressionRules(
                _gainsPositionMap, _changeInDbPerGainPosition, _maxCompressionRatio,
                destinationParameterValues, mecoControlsParameterIdProvider, channelConfiguration, maxChannelGains);
            mecoGainCompressionRules.ApplyMecoChanges(offsetData);
        }

        private void UpdateFastCompressorStrength(
            DigitalInstrumentValues destinationParameterValues,
            string destinationPresetContext,
            int destinationPresetIndex)
        {
            // Without a fast compressor map this method changes nothing.
            if (_fastCompressorPositionMap != null)
            {
                //This logic is to check if the desired position, which is 2, is in the fast compressor position map. 
                //If not, retrieve the largest key, which should be the closest to the desired position
                var fastCompressorPositionToSet = _fastCompressorPositionMap.ContainsPosition(2) != false
                    ? 2
                    : _fastCompressorPositionMap.FindMaxEnabledPosition();

                // Writes the parameter values that the chosen position maps to into the
                // destination preset and context.
                PositionMapBasedParameterHelper.ApplyPositionMapToParameters(_fastCompressorPositionMap, fastCompressorPositionToSet, destinationPresetIndex,
                    destinationPresetContext, destinationParameterValues);
            }
        }

        private void UpdateFastCompressorChannelMask(
            DigitalInstrumentValues destinationParameterValues,
            string destinationPresetContext,
            int destinationPresetIndex)
        {
            if (_isFastCompressorChannelMaskEnabledPositionMap != null)
            {
                // The mask is always set to false, whatever the environment.
                const bool maskValue = false;
                PositionMapBasedParameterHelper.ApplyPositionMapToParameters(_isFastCompressorChannelMaskEnabledPositionMap, maskValue, destinationPresetIndex,
                    destinationPresetContext, destinationParameterValues);
            }
        }

        /// <summary>
        /// Rebuilds the fast compressor map once per fetch with the same positions and items,
        /// paired in order by Zip. The virtual kneepoint 1 and 2 gain identifiers are swapped for
        /// the real fast compressor ones, so reads and writes target actual parameters.
        /// </summary>
        private void FillFastCompressorGainPositionMapInfo(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfiguration,
            Common.DataAccess.RepositoryContainer dataAccess,
            int presetIndex)
        {
            // Returns without work when the swap is already done for this fetch or there is no map
            // to rebuild.
            if (_isFastCompressorPositionMapFullyFetched || _fastCompressorPositionMap == null)
            {
                return;
            }

            var mecoParameterIdProvider = GetMecoParameterIdentifierProvider(hearingAidConfiguration, dataAccess, presetIndex);

            var positionMap = _fastCompressorPositionMap;

            // Zip pairs each ordered position with the item at the same index and stops at the
            // shorter sequence.
            var keyValuePairs = positionMap.OrderedPositions.Zip(positionMap.OrderedPositionItems, (key, value) => new KeyValuePair<int, IPositionItem>(key, value));

            var parameterIdentifiers = positionMap.ParameterIdentifiers.Select(pi =>
                {
                    if (Equals(pi, mecoParameterIdProvider.VirtualFastCompressorGainAtThresholdKneePoint1Parameter))
                    {
                        return mecoParameterIdProvider.FastCompressorGainAtThresholdKneePoint1Parameter;
                    }
                    else if (Equals(pi, mecoParameterIdProvider.VirtualFastCompressorGainAtThresholdKneePoint2Parameter))
                    {
                        return mecoParameterIdProvider.FastCompressorGainAtThresholdKneePoint2Parameter;
                    }
                    else
                    {
                        // Identifiers other than the two virtual kneepoint gains pass through
                        // unchanged.
                        return pi;
                    }
                }
                );

            _fastCompressorPositionMap = new PositionMap<int>(parameterIdentifiers, keyValuePairs);
            // Later calls, including the one after offsets are applied, return early until
            // FetchPositionMaps resets the flag.
            _isFastCompressorPositionMapFullyFetched = true;
        }

        /// <summary>
        /// Recomputes, per channel, the ratio between the input span of kneepoints 2 and 3 and the
        /// matching output span. CR = |T3 - T2| / (|T3 - T2| - (G2 - G3)). Example: T2 = 50 and T3
        /// = 70 give 20; G2 = 20 and G3 = 15 give 5; CR = 20 / 15 ≈ 1.33.
        /// </summary>
        private void UpdateCompressionRatio3(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            int destinationPresetIndex)
        {
            var mecoParameterIdProvider = GetMecoParameterIdentifierProvider(hearingAidConfigurationKey, dataAccess, destinationPresetIndex);
            var gainTwo = destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint2Parameter] as List<double>;
            var gainThree = destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint3Parameter] as List<double>;
            var thresholdTwo = destinationParameterValues[mecoParameterIdProvider.ThresholdKneepoint2Parameter] as List<double>;
            var thresholdThree = destinationParameterValues[mecoParameterIdProvider.ThresholdKneepoint3Parameter] as List<double>;
            var compressionRatioThree = destinationParameterValues[mecoParameterIdProvider.CompressionRatio3Parameter] as List<double>;

            // The loop is bounded by the compression ratio list, so the threshold and gain lists
            // must be at least as long.
            for (var i = 0; i < compressionRatioThree.Count; i++)
            {
                var delta = thresholdThree[i] - thresholdTwo[i];
                var deltaAbs = System.Math.Abs(delta);
                var gainDelta = gainTwo[i] - gainThree[i];

                // If both spans are equal, double division yields infinity, or NaN when both are
                // zero; it does not throw.
                var compressionRatio = deltaAbs / (deltaAbs - gainDelta);

                compressionRatioThree[i] = compressionRatio;
            }
        }

        /// <summary>
        /// Sets, per channel, 10 plus the headroom between the maximum gain and the kneepoint 1
        /// gain, with the headroom limited to 0..4. Example: a maximum of 30 and a kneepoint 1 gain
        /// of 27 give 3, so the value is 13. With a kneepoint 1 gain of 20, the headroom of 10 is
        /// bounded to 4, giving 14.
        /// </summary>
        private void UpdateMaximumAppliedVolume
            (TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess,
            DigitalInstrumentValues destinationParameterValues,
            int destinationPresetIndex,
            TeldeLia.Definition.ProductStructures.IHearingAidConfiguration hearingAidConfiguration)
        {
            var mecoParameterIdProvider = GetMecoParameterIdentifierProvider(hearingAidConfigurationKey, dataAccess, destinationPresetIndex);
            // Despite the variable name, this is the kneepoint 1 gain list; its length drives the
            // loop below.
            var thresholdOne = destinationParameterValues[mecoParameterIdProvider.GainAtThresholdKneepoint1Parameter] as List<double>;
            var maximumAppliedVolume = destinationParameterValues[mecoParameterIdProvider.MaximumAppliedVolume] as List<double>;
            var maxChannelGains = GetMaxChannelGainValues(hearingAidConfigurationKey, dataAccess, hearingAidConfiguration);

            for (var i = 0; i < thresholdOne.Count; i++)
            {
                var maxChannelGain = maxChannelGains[i];
                var threshold = thresholdOne[i];
                var delta = maxChannelGain - threshold;
                var targetValue = delta.LimitByBound(0d, 4d);
                maximumAppliedVolume[i] = 10 + targetValue;
            }
        }

        /// <summary>
        /// Applies one position to each expansion map that exists; the two maps are handled
        /// independently.
        /// </summary>
        private void UpdateExpansionStrength(int desiredPosition,
            DigitalInstrumentValues destinationParameterValues,
            string destinationPresetContext,
            int destinationPresetIndex)
        {
            if (_privateExpansionPositionMap != null)
            {
                PositionMapBasedParameterHelper.ApplyPositionMapToParameters(_privateExpansionPositionMap, desiredPosition, destinationPresetIndex,
                    destinationPresetContext, destinationParameterValues);
            }

            if (_privateExpansionWithTelecoilPositionMap != null)
            {
                PositionMapBasedParameterHelper.ApplyPositionMapToParameters(_privateExpansionWithTelecoilPositionMap, desiredPosition, destinationPresetIndex,
                    destinationPresetContext, destinationParameterValues);
            }
        }

        /// <summary>
        /// Looks up the channel layout (product channels and their firmware channel indexes) by
        /// configuration id. It throws InvalidOperationException when the container has no channel
        /// configuration repository.
        /// </summary>
        private static TeldeLia.Definition.ProductStructures.IChannelConfiguration GetChannelConfiguration(
            TeldeLia.Definition.ProductStructures.IHearingAidConfigurationKey hearingAidConfigurationKey,
            Common.DataAccess.RepositoryContainer dataAccess)
        {
            var channelConfigurationDataProvider = dataAccess.GetRepository<TeldeLia.DataAccess.IChannelConfigurationDataProvider>();
            if (channelConfigurationDataProvider == null)
            {
                throw new System.InvalidOperationException($"Could not find a data repository that implements {nameof(TeldeLia.DataAccess.IChannelConfigurationDataProvider)}.");
            }

            return channelConfigurationDataProvider.GetChannelConfiguration(hearingAidConfigurationKey.HearingAidConfigurationId);
        }

        /// <summary>
        /// Loads the position maps for the source preset from the "MECO" feature entry and replaces
        /// whatever an earlier call left in the fields. It must run before the other public
        /// methods, because they read these fields.
        /// </summary>
        public void FetchPositionMaps(
            IReadOnlyDictionary<string, FeatureData> featureData,
            IPresetConfiguration presetConfiguration,
            int sourcePresetIndex,
            EnvironmentName environmentName)
        {
            // Without MECO feature data, four of the maps are nulled so that the update steps skip
            // them.
            if (!featureData.ContainsKey(_featureDataKey))
            {
                _fastCompressorPositionMap = null;
                _gainsPositionMap = null;
                _privateExpansionPositionMap = null;
                _privateExpansionWithTelecoilPositionMap = null;
                return;
            }

            var data = featureData[_featureDataKey];

            // Reset before the new map is assigned, so the next
            // FillFastCompressorGainPositionMapInfo call processes this map rather than a stale
            // one.
            _isFastCompressorPositionMapFullyFetched = false;

            _fastCompressorPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(data, "FastCompressorGain",
                presetConfiguration, sourcePresetIndex);


            _isFastCompressorChannelMaskEnabledPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(data, "IsFastCompressorChannelMaskEnabled",
                presetConfiguration, sourcePresetIndex);

            _privateExpansionPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(data, "PrivateExpansion",
                presetConfiguration, sourcePresetIndex);

            _privateExpansionWithTelecoilPositionMap =
                _positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(data, "PrivateExpansionWithUniqueTelecoilParameterValues",
                presetConfiguration, sourcePresetIndex);

            // Built from the whole feature data dictionary and the dB step, not from the MECO
            // entry alone.
            _gainsPositionMap = MecoFeatureFactory.CreatePositionMapPrototypeForGainAdjustment(featureData, _changeInDbPerGainPosition);
        }
    }
}
