/*
 * Computes streaming and microphone shaping vectors from the difference between two moderate-level
 * targets for one preset, one normal and one with a streaming environment override. It writes them
 * into parameter value providers. After dependencies resolve, the first completed deserialization
 * subscribes to target changes and performs the first calculation. Later target changes
 * recalculate immediately, or are deferred until the current deserialization completes. Only the
 * first three entries of each vector are recalculated; the remaining entries keep the provider's
 * current values. The public getters and setters let callers read or overwrite the vectors
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.TargetGeneration;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation
{
    public class StreamingInputShapingVectorCalculator : IStreamingInputShapingVectorCalculator, IDependencyResolutionListener
    {
        [NeedsDependency]
        private readonly ITargetGenerationService _targetGenerationService;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// Every provider in this list receives the same stream vector, but only the first is read
        /// back.
        /// </summary>
        private readonly IReadOnlyList<IParameterValueProvider<IEnumerable<double>>> _streamShapingVectorPvps;
        /// <summary>
        /// Taken from the first element of the supplied bounds list, and only when stream providers
        /// exist. Otherwise it stays 0.
        /// </summary>
        private readonly double _minimumStreamShapingParameterValue;
        private readonly double _maximumStreamShapingParameterValue;

        private readonly IParameterValueProvider<IEnumerable<double>> _micShapingVectorPvp;
        /// <summary>
        /// Taken from the supplied lists on Piccolo, and fixed at -20 to 0 otherwise, as the
        /// constructor sets them.
        /// </summary>
        private readonly double _minimumMicShapingParameterValue;
        private readonly double _maximumMicShapingParameterValue;
        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// When true, no events are subscribed and no automatic recalculation ever runs. Only the
        /// explicit setters change the providers.
        /// </summary>
        private readonly bool _assumeTargetsDoNotChange;
        private readonly bool _isPiccolo;

        /// <summary>
        /// Guards the one-time subscription to target changes and the initial calculation on the
        /// first completed deserialization.
        /// </summary>
        private bool _deserializationOccurredOnce;
        /// <summary>
        /// Set when a relevant target change arrives mid-deserialization. It is consumed by the
        /// next DeserializationCompleted handler call.
        /// </summary>
        private bool _targetChangedDuringDeserialization;

        /// <summary>
        /// Piccolo uses the star-normal preset index. Other devices use the first auto streaming
        /// preset, and Enumerable.First throws if that list is empty.
        /// </summary>
        private int PresetUsedForTargets => _isPiccolo ?
            _environmentsFeature.GetStarNormalPresetIndex() :
            _presetConfiguration.AutoStreamingPresets.First();

        public StreamingInputShapingVectorCalculator(
            IReadOnlyList<IParameterValueProvider<IEnumerable<double>>> streamShapingVectorPvps,
            IReadOnlyList<double> minimumStreamShapingParameterValues,
            IReadOnlyList<double> maximumStreamShapingParameterValues,
            IParameterValueProvider<IEnumerable<double>> micShapingVectorPvp,
            IReadOnlyList<double> minimumMicShapingParameterValues,
            IReadOnlyList<double> maximumMicShapingParameterValues,
            Logger logger,
            bool isPiccolo,
            bool assumeTargetsDoNotChange = false)
        {
            _isPiccolo = isPiccolo;
            _assumeTargetsDoNotChange = assumeTargetsDoNotChange;
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
            _streamShapingVectorPvps = streamShapingVectorPvps;
            // The bounds lists are required only when there is at least one stream provider. With
            // none, null lists are accepted and the bounds stay 0.
            if (_streamShapingVectorPvps != null && _streamShapingVectorPvps.Any())
            {
                minimumStreamShapingParameterValues.ThrowIfNull(nameof(minimumStreamShapingParameterValues));
                maximumStreamShapingParameterValues.ThrowIfNull(nameof(maximumStreamShapingParameterValues));
                _minimumStreamShapingParameterValue = minimumStreamShapingParameterValues.First();
                _maximumStreamShapingParameterValue = maximumStreamShapingParameterValues.First();
            }

            _micShapingVectorPvp = micShapingVectorPvp;
            if (_micShapingVectorPvp != null)
            {
                // Piccolo must supply mic bounds and only their first elements are used. Other
                // devices ignore the supplied lists.
                if (isPiccolo)
                {
                    minimumMicShapingParameterValues.ThrowIfNull(nameof(minimumMicShapingParameterValues));
                    maximumMicShapingParameterValues.ThrowIfNull(nameof(maximumMicShapingParameterValues));
                    _minimumMicShapingParameterValue = minimumMicShapingParameterValues.First();
                    _maximumMicShapingParameterValue = maximumMicShapingParameterValues.First();
                }
                else
                {
                    _minimumMicShapingParameterValue = -20d;
                    _maximumMicShapingParameterValue = 0d;
                }
            }
        }

        public void OnDependenciesResolved()
        {
            if (_assumeTargetsDoNotChange)
            {
                return;
            }

            // This handler runs after every completed deserialization. It first handles the
            // one-time setup, then any change that was deferred.
            _deserializationNotifier.DeserializationCompleted += (channelSender, args) =>
            {
                // The extra IsDeserializing check avoids starting the subscription while a
                // deserialization is still in progress. The flag then stops a second subscription
                // of OnTargetChanged.
                if (!_deserializationOccurredOnce && !_deserializationNotifier.IsDeserializing)
                {
                    _targetGenerationService.Changed += OnTargetChanged;
                    UpdateStreamingInputOffsets();
                    _deserializationOccurredOnce = true;
                }

                // On the first call this flag is still false, because target changes were not yet
                // subscribed. So the two recalculations cannot both run for the same completion.
                if (_targetChangedDuringDeserialization)
                {
                    _targetChangedDuringDeserialization = false;
                    UpdateStreamingInputOffsets();
                }
            };
        }

        public void OnTargetChanged(object sender, TargetChangedEventArgs e)
        {
            // Because && binds tighter than ||, an event for preset 3 while PresetUsedForTargets
            // is 5 is ignored. An event with a null preset index is treated as relevant and
            // continues.
            if (e.PresetIndex != null && e.PresetIndex != PresetUsedForTargets || _assumeTargetsDoNotChange)
            {
                return;
            }

            // Recalculating now could read half-restored state. The flag defers the work to the
            // DeserializationCompleted handler.
            if (_deserializationNotifier.IsDeserializing)
            {
                _targetChangedDuringDeserialization = true;
            }
            else
            {
                UpdateStreamingInputOffsets();
            }
        }

        /// <summary>
        /// Returns null when there are no stream providers. Otherwise it returns the first
        /// provider's value, which matches the others after any write through this class.
        /// </summary>
        public IReadOnlyList<double> GetStreamShapingVector()
        {
            if (_streamShapingVectorPvps == null || !_streamShapingVectorPvps.Any())
            {
                return null;
            }

            return _streamShapingVectorPvps.First().ParameterValue.AsReadOnlyList();
        }

        public IReadOnlyList<double> GetMicShapingVector()
        {
            if (_micShapingVectorPvp == null)
            {
                return null;
            }

            return _micShapingVectorPvp.ParameterValue.AsReadOnlyList();
        }

        /// <summary>
        /// A null or empty vector is ignored, so callers cannot clear the providers this way. A
        /// non-empty vector is written to every stream provider.
        /// </summary>
        public void SetStreamShapingVector(IReadOnlyList<double> streamShapingVector)
        {
            if (streamShapingVector == null || !streamShapingVector.Any())
            {
                return;
            }

            SetOffsetsInPvps(streamShapingVector, _streamShapingVectorPvps);
        }

        public void SetMicShapingVector(IReadOnlyList<double> micShapingVector)
        {
            if (micShapingVector == null)
            {
                return;
            }

            _micShapingVectorPvp.ParameterValue = micShapingVector;
        }

        /// <summary>
        /// Either half may be null, when its provider is absent or the combination had no data.
        /// That provider is then left as it was.
        /// </summary>
        private void UpdateStreamingInputOffsets()
        {
            var (streamOffsets, micOffsets) = CalculateInputShapingVectorParameterValues();

            if (streamOffsets != null)
            {
                SetOffsetsInPvps(streamOffsets, _streamShapingVectorPvps);
            }

            if (micOffsets != null)
            {
                _micShapingVectorPvp.ParameterValue = micOffsets;
            }
        }

        /// <summary>
        /// Assigns the same list instance to every provider.
        /// </summary>
        private static void SetOffsetsInPvps(IReadOnlyList<double> values, IReadOnlyList<IParameterValueProvider<IEnumerable<double>>> pvps)
        {
            foreach (var productStructure in pvps)
            {
                productStructure.ParameterValue = values;
            }
        }

        #region private

        private (IReadOnlyList<double> streamOffsets, IReadOnlyList<double> micOffsets) CalculateInputShapingVectorParameterValues()
        {
            IReadOnlyList<double> finalStreamValues = null;
            IReadOnlyList<double> finalMicValues = null;

            // Interpolated onto the WOLA channel centers so that each entry lines up with one
            // shaping vector entry. The same difference feeds both the stream and the mic vector.
            var diffOfRnTargetAndAsTarget = GetStarNormalMinusStreamingModerateTargets().AdaptWithInterpolation(SpectrumDefinition.WolaChannelCenters);

            if (_streamShapingVectorPvps != null && _streamShapingVectorPvps.Any())
            {
                // The stream vector uses the negated difference and the mic vector the difference
                // itself. For example, a difference of 5 with stream bounds -10 to 10 gives -5 for
                // stream, and with the non-Piccolo mic range -20 to 0 it gives 0 for mic.
                var calculatedStreamValues = diffOfRnTargetAndAsTarget.Select(x => (-x.Value).LimitByBound(_minimumStreamShapingParameterValue, _maximumStreamShapingParameterValue)).AsReadOnlyList();
                var currentUnderlyingStreamValues = _streamShapingVectorPvps.First().ParameterValue;
                finalStreamValues = CombineParameterValues(calculatedStreamValues, currentUnderlyingStreamValues);
            }

            if (_micShapingVectorPvp != null)
            {
                var calculatedMicValues = diffOfRnTargetAndAsTarget.Select(x => x.Value.LimitByBound(_minimumMicShapingParameterValue, _maximumMicShapingParameterValue)).AsReadOnlyList();
                finalMicValues = CombineParameterValues(calculatedMicValues, _micShapingVectorPvp.ParameterValue);
            }

            return (finalStreamValues, finalMicValues);
        }

        private Spectrum GetStarNormalMinusStreamingModerateTargets()
        {
            var presetForTargetGeneration = PresetUsedForTargets;

            // Both target requests use identical levels, coupler mode, unit and stimulus, so the
            // two moderate categories differ only by the streaming override.
            var inputLevels = new[] { 50, 65, 80, 200 };

            var rawTargetsStarNormal = _targetGenerationService.GenerateTarget(
                presetIndex: presetForTargetGeneration,
                inputLevels: inputLevels,
                couplerMode: CouplerMode.RealEar,
                levelUnit: LevelUnit.DbSpl,
                inputStimulusType: InputStimulusType.PinkNoise);
            var rawTargetsStreaming = _targetGenerationService.GenerateTarget(
                presetIndex: presetForTargetGeneration,
                inputLevels: inputLevels,
                couplerMode: CouplerMode.RealEar,
                levelUnit: LevelUnit.DbSpl,
                inputStimulusType: InputStimulusType.PinkNoise,
                environmentOverride: EnvironmentName.Streaming);

            _categorizedLogger.Info(FormattableString.Invariant($"Creating stream shaping targets for preset {presetForTargetGeneration}"));

            var rnModerateFrequencyResponse = rawTargetsStarNormal[InputLevelCategory.Moderate].GetOutputSpectrum();
            _categorizedLogger.Info(FormattableString.Invariant($"Normal moderate {rnModerateFrequencyResponse.ToString("f3")}"));

            var asModerateFrequencyResponse = rawTargetsStreaming[InputLevelCategory.Moderate].GetOutputSpectrum();
            _categorizedLogger.Info(FormattableString.Invariant($"Streaming moderate {asModerateFrequencyResponse.ToString("f3")}"));

            // The result is positive at frequencies where the normal target lies above the
            // streaming target.
            return rnModerateFrequencyResponse - asModerateFrequencyResponse;
        }

        /// <summary>
        /// Returns null if either input is null or empty, which makes UpdateStreamingInputOffsets
        /// skip that provider.
        /// </summary>
        private static List<double> CombineParameterValues(IReadOnlyList<double> calculatedValues, IEnumerable<double> currentPvpValues)
        {
            if (calculatedValues == null || !calculatedValues.Any() || currentPvpValues == null || !currentPvpValues.Any())
            {
                return null;
            }

            // The result keeps the provider's length when there are at least three calculated
            // values. For example, 10 calculated and 8 current gives 3 calculated plus current
            // entries 4 to 8, which is 8 in total. With fewer than three current values, only the
            // calculated head remains.
            var upComingMinusThreeCount = currentPvpValues.Count() - 3;
            var finalValues = calculatedValues.Take(3).ToList();
            var fourToEndValuesFromPvp = currentPvpValues.Skip(3).Take(upComingMinusThreeCount).AsArray();
            finalValues.AddRange(fourToEndValuesFromPvp);

            return finalValues;
        }

        #endregion
    }
}
