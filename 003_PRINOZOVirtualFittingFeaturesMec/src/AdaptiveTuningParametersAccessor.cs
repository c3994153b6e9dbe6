/*
 * Holds the adaptive tuning values of one device for each environment: offset gains at three
 * threshold kneepoints and, where the identifier provider supports non-gain offsets, compression
 * ratios and two update-enable flags. The constructor picks which environments apply from the
 * device family and tuning version. It then builds one nested record per environment that binds
 * each value to a parameter identifier and a parameter value provider. Every getter and setter
 * looks up that record by environment and then indexes a list with one value per channel, so each
 * expects an environment from the chosen set and a channel within that list. Serialize walks the
 * same records to collect current values by identifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class AdaptiveTuningParametersAccessor : IAdaptiveTuningParametersAccessor
    {
        public AdaptiveTuningParametersAccessor(
            IParameterValueProviderFactory parameterValueProviderFactory,
            IDictionary<ParameterIdentifier, object> defaultParameters,
            IMecoAdaptiveTuningParameterIdentifierProvider mecoAdaptiveTuningParameterIdentifierProvider,
            bool isPiccolo,
            double maxOffsetParameterValue,
            double minOffsetParameterValue,
            AdaptiveTuningVersion adaptiveTuningVersion)
        {
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            mecoAdaptiveTuningParameterIdentifierProvider.ThrowIfNull(nameof(mecoAdaptiveTuningParameterIdentifierProvider));
            defaultParameters.ThrowIfNull(nameof(defaultParameters));

            // Non-Piccolo devices get the fixed four-environment list whatever the version.
            // Piccolo devices choose by version, and any version other than V1 or V2 throws before
            // any record is built.
            List<AdaptiveTuningEnvironment> supportedEnvironments;
            if (isPiccolo)
            {
                if (adaptiveTuningVersion == AdaptiveTuningVersion.V2)
                {
                    supportedEnvironments = _v2AdaptiveTuningEnvironmentsPiccolo;
                }
                else if (adaptiveTuningVersion == AdaptiveTuningVersion.V1)
                {
                    supportedEnvironments = _basicAdaptiveTuningEnvironmentsPiccolo.ToList();
                }
                else
                {
                    throw new InvalidOperationException("Adaptive tuning parameters were requested, but adaptive tuning isn't supported by this device.");
                }
            }
            else
            {
                supportedEnvironments = _supportedAdaptiveTuningEnvironmentsSsi;
            }

            // ToDictionary keys each record by its environment, so a repeated environment in the
            // chosen list would throw here. Each record resolves its identifiers and providers
            // once, at this point.
            _adaptiveTuningEnvironments = supportedEnvironments.ToDictionary(x => x, x =>
                new SingleAdaptiveTuningEnvironment(x, parameterValueProviderFactory, defaultParameters, mecoAdaptiveTuningParameterIdentifierProvider, isPiccolo));

            // These bounds are used only by SetOffset, which clamps to them; compression ratios
            // are stored unclamped.
            _maxOffsetParameterValue = maxOffsetParameterValue;
            _minOffsetParameterValue = minOffsetParameterValue;
        }

        /// <summary>
        /// The four environments used whenever isPiccolo is false.
        /// </summary>
        private static readonly List<AdaptiveTuningEnvironment> _supportedAdaptiveTuningEnvironmentsSsi = new List<AdaptiveTuningEnvironment> { AdaptiveTuningEnvironment.Omni, AdaptiveTuningEnvironment.FixedDirectional, AdaptiveTuningEnvironment.Telecoil, AdaptiveTuningEnvironment.Streaming };

        /// <summary>
        /// Piccolo environments for version V1; the constructor takes a copy of this list through
        /// ToList.
        /// </summary>
        private static readonly List<AdaptiveTuningEnvironment> _basicAdaptiveTuningEnvironmentsPiccolo = new List<AdaptiveTuningEnvironment>
        {
            AdaptiveTuningEnvironment.Omni, AdaptiveTuningEnvironment.OmniTinnitus, AdaptiveTuningEnvironment.OmniNoisyMusicVenue, AdaptiveTuningEnvironment.OmniMusic, AdaptiveTuningEnvironment.OmniSoftVoice, AdaptiveTuningEnvironment.OmniCalmSituation, AdaptiveTuningEnvironment.OmniSpeechInQuiet, AdaptiveTuningEnvironment.OmniSpeechInNoise, AdaptiveTuningEnvironment.OmniRestaurant, AdaptiveTuningEnvironment.FixedDirectional, AdaptiveTuningEnvironment.OmniLoudSituation, AdaptiveTuningEnvironment.OmniReverberantSpeech, AdaptiveTuningEnvironment.Telecoil, AdaptiveTuningEnvironment.OmniNoisyMusicVenueSpeech, AdaptiveTuningEnvironment.FixedDirectionalTinnitus, AdaptiveTuningEnvironment.FixedDirectionalNoisyMusicVenue, AdaptiveTuningEnvironment.FixedDirectionalMusic, AdaptiveTuningEnvironment.FixedDirectionalSoftVoice, AdaptiveTuningEnvironment.Streaming, AdaptiveTuningEnvironment.FixedDirectionalCalmSituation, AdaptiveTuningEnvironment.FixedDirectionalSpeechInQuiet, AdaptiveTuningEnvironment.FixedDirectionalSpeechInNoise, AdaptiveTuningEnvironment.FixedDirectionalRestaurant, AdaptiveTuningEnvironment.FixedDirectionalLoudSituation
        };
        /// <summary>
        /// Piccolo environments for version V2, read once from AdaptiveTuning when the class is
        /// first used; the constructor uses this list as it is.
        /// </summary>
        private static List<AdaptiveTuningEnvironment> _v2AdaptiveTuningEnvironmentsPiccolo = new List<AdaptiveTuningEnvironment>(AdaptiveTuning.GetAdaptiveTuningEnvironments(AdaptiveTuningVersion.V2));

        /// <summary>
        /// Per-environment record that ties the kneepoint gains and the optional compression values
        /// to their identifiers, their providers and their defaults.
        /// </summary>
        private class SingleAdaptiveTuningEnvironment
        {
            public SingleAdaptiveTuningEnvironment(AdaptiveTuningEnvironment environment, IParameterValueProviderFactory parameterValueProviderFactory, IDictionary<ParameterIdentifier, object> defaultParameters, IMecoAdaptiveTuningParameterIdentifierProvider mecoAdaptiveTuningParameterIdentifierProvider, bool isPiccolo)
            {
                // The identifier provider turns this string form into parameter identifiers, and
                // the string form depends on the device family as well as on the environment.
                string environmentString = AdaptiveTuning.AsString(environment, isPiccolo);
                GainToParameterIdentifierDictionary = new Dictionary<AdaptiveTuningGain, ParameterIdentifier>
                {
                    { AdaptiveTuningGain.OffsetGainAtThresholdKneepoint1, mecoAdaptiveTuningParameterIdentifierProvider.GetOffsetGainAtThresholdKneepoint1Parameter(environmentString) },
                    { AdaptiveTuningGain.OffsetGainAtThresholdKneepoint2, mecoAdaptiveTuningParameterIdentifierProvider.GetOffsetGainAtThresholdKneepoint2Parameter(environmentString) },
                    { AdaptiveTuningGain.OffsetGainAtThresholdKneepoint3, mecoAdaptiveTuningParameterIdentifierProvider.GetOffsetGainAtThresholdKneepoint3Parameter(environmentString) },
                };

                // One provider per kneepoint gain, each holding a list with one value per channel.
                Gains = GainToParameterIdentifierDictionary.ToDictionary(x => x.Key,
                    x => parameterValueProviderFactory.CreateParameterValueProvider<List<double>>(x.Value,
                        default(ParameterPermission), true));
                // Defaults are read once from defaultParameters. The indexer throws if a gain
                // identifier is missing, and a value that is not an IList<double> becomes null
                // here.
                DefaultValues = GainToParameterIdentifierDictionary.ToDictionary(x => x.Key,
                    x => defaultParameters[x.Value] as IList<double>);

                // When non-gain offsets are unsupported, the compression ratio provider, both flag
                // providers and their identifiers stay null, and the accessor methods below treat
                // null as unsupported.
                if (mecoAdaptiveTuningParameterIdentifierProvider.IsNonGainOffsetParametersSupported)
                {
                    CompressionRatioParameterIdentifier =
                        mecoAdaptiveTuningParameterIdentifierProvider.GetAdaptiveTuningCompressionRatioParameter(
                            environmentString);
                    CompressionRatio =
                        parameterValueProviderFactory.CreateParameterValueProvider<List<double>>(
                            CompressionRatioParameterIdentifier, default(ParameterPermission), true);

                    CompressionRatioUpdateEnabledParameterIdentifier =
                        mecoAdaptiveTuningParameterIdentifierProvider.GetCompressionRatio3UpdateEnableParameter(
                            environmentString);
                    IsCompressionRatioUpdateEnabledPvp =
                        parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                            CompressionRatioUpdateEnabledParameterIdentifier,
                            default(ParameterPermission), false);

                    // A missing default counts as false; a present value must be a bool or the
                    // cast throws.
                    IsCompressionRatioUpdateEnabledDefaultValue =
                        defaultParameters.TryGetValue(CompressionRatioUpdateEnabledParameterIdentifier, out var value) &&
                        (bool)value;

                    GainAtCompressionKneePointsUpdateEnabledParameterIdentifier =
                        mecoAdaptiveTuningParameterIdentifierProvider
                            .GetGainAtThresholdKneepointsUpdateEnableParameter(
                                environmentString);
                    IsGainAtCompressionKneePointsUpdateEnabledPvp =
                        parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                            GainAtCompressionKneePointsUpdateEnabledParameterIdentifier,
                            default(ParameterPermission), false);
                }
            }

            public IReadOnlyDictionary<AdaptiveTuningGain, ParameterIdentifier> GainToParameterIdentifierDictionary;
            public ParameterIdentifier CompressionRatioParameterIdentifier;
            public ParameterIdentifier CompressionRatioUpdateEnabledParameterIdentifier;
            public ParameterIdentifier GainAtCompressionKneePointsUpdateEnabledParameterIdentifier;

            public IReadOnlyDictionary<AdaptiveTuningGain, IParameterValueProvider<List<double>>> Gains { get; }
            public IReadOnlyDictionary<AdaptiveTuningGain, IList<double>> DefaultValues { get; }
            public IParameterValueProvider<List<double>> CompressionRatio { get; }
            public IParameterValueProvider<bool> IsCompressionRatioUpdateEnabledPvp { get; }
            public bool IsCompressionRatioUpdateEnabledDefaultValue { get; }
            public IParameterValueProvider<bool> IsGainAtCompressionKneePointsUpdateEnabledPvp { get; }
        }

        /// <summary>
        /// Keyed by every supported environment; a lookup with any other environment throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly IReadOnlyDictionary<AdaptiveTuningEnvironment, SingleAdaptiveTuningEnvironment> _adaptiveTuningEnvironments;
        private readonly double _maxOffsetParameterValue;
        private readonly double _minOffsetParameterValue;

        /// <summary>
        /// Writes one channel's offset by copying the whole list, replacing that entry with the
        /// clamped value and assigning the new list back. The check compares the stored value with
        /// the unclamped request. With bounds -10 and 10 and a stored value of 10, a request of 15
        /// still writes 10 again, while a request equal to the stored value writes nothing.
        /// </summary>
        public void SetOffset(AdaptiveTuningEnvironment environment, AdaptiveTuningGain gain, int channel, double offset)
        {
            if (!_adaptiveTuningEnvironments[environment].Gains[gain].ParameterValue[channel].ApproximatelyEquals(offset))
            {
                var gains = new List<double>(_adaptiveTuningEnvironments[environment].Gains[gain].ParameterValue);
                gains[channel] = offset.LimitByBound(_minOffsetParameterValue, _maxOffsetParameterValue);
                // The change reaches the provider by assigning a new list to ParameterValue, not
                // by editing the old list in place.
                _adaptiveTuningEnvironments[environment].Gains[gain].ParameterValue = gains;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when this environment has no compression ratio
        /// provider. Otherwise it returns true whether or not the value changed, and unlike
        /// SetOffset it stores the value without clamping.
        /// </summary>
        public bool SetCompressionRatio(AdaptiveTuningEnvironment environment, int channel, double compressionRatio)
        {
            if (_adaptiveTuningEnvironments[environment] == null || _adaptiveTuningEnvironments[environment].CompressionRatio == null)
            {
                return false;
            }

            if (!_adaptiveTuningEnvironments[environment].CompressionRatio.ParameterValue[channel].ApproximatelyEquals(compressionRatio))
            {
                var cr = new List<double>(_adaptiveTuningEnvironments[environment].CompressionRatio
                    .ParameterValue);
                cr[channel] = compressionRatio;
                _adaptiveTuningEnvironments[environment].CompressionRatio.ParameterValue = cr;
            }

            return true;
        }

        public double GetOffset(AdaptiveTuningEnvironment environment, AdaptiveTuningGain gain, int channel)
        {
            return _adaptiveTuningEnvironments[environment].Gains[gain].ParameterValue[channel];
        }

        /// <summary>
        /// Has no null check, so it expects an environment for which SetCompressionRatio returns
        /// true.
        /// </summary>
        public double GetCompressionRatio(AdaptiveTuningEnvironment environment, int channel)
        {
            return _adaptiveTuningEnvironments[environment].CompressionRatio.ParameterValue[channel];
        }

        /// <summary>
        /// Returns the value captured at construction rather than the provider's current value, so
        /// SetOffset never changes it.
        /// </summary>
        public double GetDefaultOffset(AdaptiveTuningEnvironment environment, AdaptiveTuningGain gain, int channel)
        {
            return _adaptiveTuningEnvironments[environment].DefaultValues[gain][channel];
        }

        /// <summary>
        /// Does nothing when the flag is unsupported. Otherwise it writes back the default captured
        /// at construction, which is false if defaultParameters lacked that entry.
        /// </summary>
        public void ResetIsCompressionRatioUpdateEnabledToDefault(AdaptiveTuningEnvironment environment)
        {
            if (_adaptiveTuningEnvironments[environment].IsCompressionRatioUpdateEnabledPvp == null)
            {
                return;
            }

            var defaultValue = _adaptiveTuningEnvironments[environment].IsCompressionRatioUpdateEnabledDefaultValue;
            _adaptiveTuningEnvironments[environment].IsCompressionRatioUpdateEnabledPvp.ParameterValue = defaultValue;
        }

        /// <summary>
        /// An unsupported flag reads as false.
        /// </summary>
        public bool IsCompressionRatioUpdatesEnabled(AdaptiveTuningEnvironment environment)
        {
            return _adaptiveTuningEnvironments[environment].IsCompressionRatioUpdateEnabledPvp?.ParameterValue ?? false;
        }

        /// <summary>
        /// An unsupported flag reads as true, the opposite of IsCompressionRatioUpdatesEnabled. An
        /// environment without non-gain support therefore still reports gain updates as enabled.
        /// </summary>
        public bool IsGainAtCompressionThresholdKneePointsUpdatesEnabled(AdaptiveTuningEnvironment environment)
        {
            return _adaptiveTuningEnvironments[environment].IsGainAtCompressionKneePointsUpdateEnabledPvp == null || _adaptiveTuningEnvironments[environment].IsGainAtCompressionKneePointsUpdateEnabledPvp.ParameterValue;
        }

        public void LoopThroughAdaptiveTuningEnvironments(Action<AdaptiveTuningEnvironment, bool, bool> toDo)
        {
            toDo.ThrowIfNull(nameof(toDo));
            foreach (var environment in _adaptiveTuningEnvironments.Keys)
            {
                toDo(environment, IsGainAtCompressionThresholdKneePointsUpdatesEnabled(environment),
                    IsCompressionRatioUpdatesEnabled(environment));
            }
        }

        public void LoopThroughAdaptiveTuningEnvironments(Action<AdaptiveTuningEnvironment> toDo)
        {
            toDo.ThrowIfNull(nameof(toDo));
            foreach (var environment in _adaptiveTuningEnvironments.Keys)
            {
                toDo(environment);
            }
        }

        /// <summary>
        /// Collects the three gain lists for each environment, followed by whichever of the
        /// compression ratio and the two flags exist, each under its own parameter identifier. The
        /// values are the providers' current ones, not the defaults.
        /// </summary>
        public ReadOnlyModeledInstrumentValues Serialize()
        {
            var values = new ReadOnlyModeledInstrumentValues();

            foreach (var environment in _adaptiveTuningEnvironments.Keys)
            {
                var e = _adaptiveTuningEnvironments[environment];
                foreach (var gain in e.Gains.Keys)
                {
                    var parameterIdentifier = e.GainToParameterIdentifierDictionary[gain];
                    var value = _adaptiveTuningEnvironments[environment].Gains[gain].ParameterValue;
                    values.Add(parameterIdentifier, value);
                }

                if (e.CompressionRatio != null)
                {
                    values.Add(e.CompressionRatioParameterIdentifier, e.CompressionRatio.ParameterValue);
                }

                if (e.IsGainAtCompressionKneePointsUpdateEnabledPvp != null)
                {
                    values.Add(e.GainAtCompressionKneePointsUpdateEnabledParameterIdentifier, e.IsGainAtCompressionKneePointsUpdateEnabledPvp.ParameterValue);
                }

                if (e.IsCompressionRatioUpdateEnabledPvp != null)
                {
                    values.Add(e.CompressionRatioUpdateEnabledParameterIdentifier, e.IsCompressionRatioUpdateEnabledPvp.ParameterValue);
                }
            }

            return values;
        }
    }
}
