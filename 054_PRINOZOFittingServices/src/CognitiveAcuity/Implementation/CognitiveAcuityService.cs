/*
 * Computes hearing-benefit figures for the fitted side. Audibility and intelligibility come from
 * the patient's audiogram, fixed per-band tables and the modeled aided response. Comfort, focus
 * and sociability come from per-preset data-log records, and usage times come from the data-log
 * services. Fields marked NeedsDependency are supplied from outside, and those with Required =
 * false may be null, so every data-log method falls back to 0, TimeSpan.Zero or a completed task.
 * Audibility and intelligibility both call GetAirConductionSplSpectrum so that every per-band
 * array lines up index by index on the grid from _modelSpectrumProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Fitting.Services.CognitiveAcuity.Implementation
{
    /// <summary>
    /// Default realization of <see cref="ICognitiveAcuityService"/>.
    /// </summary>
    public class CognitiveAcuityService : ICognitiveAcuityService
    {
        /// <summary>
        /// GetAirConductionSplSpectrum reads the audiogram from here, for the side given by
        /// _fittingConfigurationFeature.
        /// </summary>
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// Supplies the side whose audiogram is used for thresholds.
        /// </summary>
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Provides the frequency grid onto which thresholds, responses and all fixed tables are
        /// resampled before they are combined per band.
        /// </summary>
        [NeedsDependency]
        private readonly IModelSpectrumProvider _modelSpectrumProvider;

        /// <summary>
        /// Optional; when null, comfort, focus and sociability return 0, the use-time getters
        /// return TimeSpan.Zero and RefreshDataAsync does nothing.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IBasicDataLogService _basicDataLogService;

        /// <summary>
        /// Optional per-preset records. Results are keyed by PresetIndex through Add and
        /// ToDictionary, so two records with the same index make those calls throw.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IReadOnlyList<IDataLogServicePreset> _dataLogServicePresets;

        /// <summary>
        /// Optional; only GetAverageDailyStreamingTime reads it.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IStreamingDataLogService _streamingDataLogService;

        /// <summary>
        /// Supplies the modeled aided response that the audibility figure compares against
        /// thresholds.
        /// </summary>
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;

        /// <summary>
        /// Intelligibility takes the kneepoint-2 gains from the entry whose PresetIndex is 0; First
        /// throws if there is no such entry.
        /// </summary>
        [NeedsDependency]
        private readonly IReadOnlyList<IModelInputMecoPreset> _mecoParameterValueAccesses;

        /// <summary>
        /// Returns, in percentage points, the share of bands audible aided minus the share audible
        /// unaided. For example, with 24 bands, 6 audible unaided and 18 aided, the result is 75 -
        /// 25 = 50. The result can be negative.
        /// </summary>
        public double GetPercentImprovementInAudibility()
        {
            var outputFrequencies = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            // Thresholds in SPL on the same grid, so index i refers to the same band in every
            // array below.
            var measuredOutputSpectrum = GetAirConductionSplSpectrum(outputFrequencies);

            // Indexed by band position, so the grid must have no more entries than this 24-value
            // array.
            var moderateInputValues = new[] {54.00, 57.9, 52.30, 48.70, 48.46, 48.03, 46.86, 46.14, 44.47, 43.22, 42.69, 42.62, 42.53, 42.20, 41.64, 41.10, 41.18, 41.74, 42.33, 42.41, 42.51, 42.46, 42.15, 41.87};
            // Requests the modeled response for index 0 with the single input value 65, earhook
            // coupler, SPL units and a composite stimulus, then linearly resamples the first
            // result onto the grid; bands outside its range become zero.
            var maximumAidedResponse = _modelingResponseService
                .GetModeledResponse(0, new List<int>{65}, CouplerMode.Earhook, LevelUnit.SPL, InputStimulusType.Composite, false).First().Value
                .AdaptWithInterpolation(outputFrequencies, InterpolationAlgorithm.Linear, ExtrapolationMethod.ReturnZero)
                .Levels;

            var airConductionThresholds = measuredOutputSpectrum.Levels;
            // A band counts as audible unaided when its threshold minus the fixed input value
            // compares approximately below zero.
            var inputCountWithPositiveAudibility = airConductionThresholds.Select((s, i) => (s - moderateInputValues[i]).ApproximatelyLessThan(0) ? 1 : 0).Sum();
            // A band counts as audible aided when the modeled response compares approximately
            // above the threshold.
            var tmpOutputCountWithPositiveAudibility = maximumAidedResponse.Select((s, i) => (s - airConductionThresholds[i]).ApproximatelyGreaterThan(0) ? 1 : 0).Sum();

            // Both counts are divided by the band count; an empty grid gives 0/0, which is NaN.
            var unaidedPercentage = Convert.ToDouble(inputCountWithPositiveAudibility, CultureInfo.InvariantCulture) / airConductionThresholds.Count * 100;
            var aidedPercentage = Convert.ToDouble(tmpOutputCountWithPositiveAudibility, CultureInfo.InvariantCulture) / airConductionThresholds.Count * 100;

            return aidedPercentage - unaidedPercentage;
        }

        /// <summary>
        /// Returns a band-weighted score for aided speech minus the same score unaided, times 100.
        /// Per band, a factor derived from the speech level minus the internal noise level is
        /// multiplied by a weight. The aided score also applies a level-dependent factor once the
        /// gain exceeds 10.
        /// </summary>
        public double GetPercentImprovementInIntelligibility()
        {
            var kneePointGainValues = _mecoParameterValueAccesses.First(a => a.PresetIndex == 0).GainAtThresholdKneepoint2;

            var meco55DBSplFrequencyDefinition = _modelSpectrumProvider.GetMECOSpectrumDefinition();
            var referenceOutputSpectrumDefinitionCount = meco55DBSplFrequencyDefinition.Count;
            // Grid of the three fixed tables below. Each table is linearly resampled onto the
            // model grid, and values outside 200–9400 Hz become zero.
            var normalSpeechSpectrumForModerateFrequencyDefinition = new SpectrumDefinition(new[] {200, 500, 800, 1100, 1400, 1700, 2000, 2300, 2700, 3000, 3300, 3600, 3900, 4200, 4500, 4800, 5200, 5600, 6300, 6900, 7500, 8100, 8800, 9400});

            var normalSpeechSpectrumForModerateLevels = new Spectrum(new[]
            {
                38.47,
                40.29,
                36.62,
                29.86,
                30.05,
                30.61,
                32.54,
                33.39,
                32.51,
                28.01,
                28.38,
                27.73,
                23.63,
                23.63,
                21.68,
                18.24,
                18.82,
                11.37,
                12.49,
                6.08,
                7.1,
                0.36,
                0.36,
                0.36
            }, normalSpeechSpectrumForModerateFrequencyDefinition)
                .AdaptWithInterpolation(meco55DBSplFrequencyDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.ReturnZero)
                .Levels;

            var unaidedInternalNoise = new Spectrum(new[]
            {
                2.66,
                -4.03,
                -6.96,
                -9.86,
                -10.28,
                -13.00,
                -14.93,
                -17.03,
                -19.08,
                -23.20,
                -22.60,
                -22.80,
                -25.90,
                -25.90,
                -22.68,
                -24.2,
                -21.67,
                -19.00,
                -12.79,
                -11.70,
                -6.97,
                -6.00,
                -6.00,
                -6.00
            }, normalSpeechSpectrumForModerateFrequencyDefinition)
                .AdaptWithInterpolation(meco55DBSplFrequencyDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.ReturnZero)
                .Levels;

            var articulationIndexWeightingFactor = new Spectrum(new[]
            {
                0.0195,
                0.0533,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0577,
                0.0469,
                0.0460,
                0.0456,
                0.0343,
                0.0312,
                0.0226,
                0.0205,
                0.011,
                0.011,
                0.011
            }, normalSpeechSpectrumForModerateFrequencyDefinition)
                .AdaptWithInterpolation(meco55DBSplFrequencyDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.ReturnZero)
                .Levels;

            // Thresholds and kneepoint gains are both per band on the model grid, and ZipToArray
            // pairs them by position.
            var airConductionThresholds = GetAirConductionSplSpectrum(meco55DBSplFrequencyDefinition).Levels;
            // Threshold minus gain per band; for example, a threshold of 60 with a gain of 25
            // gives 35.
            var internalNoiseLevels = airConductionThresholds.ZipToArray(kneePointGainValues, (u, a) => u - a);
            // Aided noise is the noise table plus threshold minus gain; unaided noise is the noise
            // table plus the full threshold.
            var aidedInternalNoiseLevel = unaidedInternalNoise.ZipToArray(internalNoiseLevels, (n, t) => n + t);
            var unaidedInternalNoiseLevel = unaidedInternalNoise.ZipToArray(airConductionThresholds, (n, t) => n + t);
            // Speech level plus gain, so aidedResponse minus speech equals the gain in each band.
            var aidedResponse = normalSpeechSpectrumForModerateLevels.ZipToArray(kneePointGainValues, (n, a) => n + a);

            // The factor stays 1 unless gain exceeds 10, then falls by 0.0066 per decibel above
            // 10; a gain of 30 gives 1 - 0.0066 × 20 = 0.868.
            var linearResponse = aidedResponse
                .Select((r, i) => (r - normalSpeechSpectrumForModerateLevels[i]).ApproximatelyGreaterThan(10) ?
                    (-0.0066) * (aidedResponse[i] - normalSpeechSpectrumForModerateLevels[i] - 10) + 1 :
                    1.0000)
                .AsArray(referenceOutputSpectrumDefinitionCount);

            // Maps speech minus aided noise onto 0..1: (difference + 15) / 30, clipped. A
            // difference of 5 gives 20 / 30 ≈ 0.667, while -15 or below gives 0 and 15 or above
            // gives 1.
            var tmpNormalMinusUnaidedNoisePlus15 = normalSpeechSpectrumForModerateLevels
                .ZipToArray(aidedInternalNoiseLevel, (n, i) => ((n - i + 15) / 30).LimitByBound(0, 1));

            // Aided score: the per-band product of the level factor, the 0..1 factor and the
            // weight, summed across bands.
            var bgs = linearResponse.ZipToArray(tmpNormalMinusUnaidedNoisePlus15, (l, s) => l * s)
                .Zip(articulationIndexWeightingFactor, (a, i) => a * i)
                .Sum();

            // Same 0..1 mapping as above but against unaided noise, with no level factor applied.
            var unaidedNormalSpeechSpectrumForModerateLevels = normalSpeechSpectrumForModerateLevels.AsArray(referenceOutputSpectrumDefinitionCount)
                .Select((n, i) => ((n - unaidedInternalNoiseLevel[i] + 15) / 30).LimitByBound(0, 1)).AsArray(referenceOutputSpectrumDefinitionCount);

            var ubg = unaidedNormalSpeechSpectrumForModerateLevels
                .ZipToArray(articulationIndexWeightingFactor, (u, b) => u * b)
                .Sum();

            // For example, an aided score of 0.62 and an unaided score of 0.41 give 21.
            return ((bgs - ubg) * 100);
        }

        /// <summary>
        /// Returns the sum, over presets and four environments, of usage share × environment share
        /// × absolute mean per-channel gain reduction. Without either data-log dependency it
        /// returns 0.
        /// </summary>
        public double GetPercentImprovementInComfort()
        {
            if (_basicDataLogService == null || _dataLogServicePresets == null)
            {
                return 0;
            }

            // Indexed by PresetIndex below, so it must hold an entry for every preset index in
            // _dataLogServicePresets.
            var usagePercentPerPreset = _basicDataLogService.PresetUsagePercentages;
            var averageQuietGainReductions = GetAverageQuietGainReductions();
            var averageMachineNoiseGainReductions = GetAverageMachineNoiseGainReductions();
            var averageNoiseManagementGainReductions = GetAverageNoiseManagementGainReductions();
            var averageSpeechOtherNoiseGainReductions = GetAverageSpeechOtherNoiseGainReductions();

            // Each dictionary maps preset index to preset usage times environment share; for
            // example, 40 × 0.5 gives 20.
            IDictionary<int, double> quietDictionary = new Dictionary<int, double>();
            IDictionary<int, double> machineDictionary = new Dictionary<int, double>();
            IDictionary<int, double> noiseManagementDictionary = new Dictionary<int, double>();
            IDictionary<int, double> speechDictionary = new Dictionary<int, double>();

            foreach (var dataLogServicePreset in _dataLogServicePresets)
            {
                var presetIndex = dataLogServicePreset.PresetIndex;
                var environmentPercentages = dataLogServicePreset.UsagePercentagePerEnvironmentType;
                quietDictionary.Add(presetIndex, usagePercentPerPreset[presetIndex] * environmentPercentages[DataLoggingEnvironmentType.Quiet]);
                machineDictionary.Add(presetIndex, usagePercentPerPreset[presetIndex] * environmentPercentages[DataLoggingEnvironmentType.MachineNoise]);
                noiseManagementDictionary.Add(presetIndex, usagePercentPerPreset[presetIndex] * environmentPercentages[DataLoggingEnvironmentType.NoiseManagement]);
                speechDictionary.Add(presetIndex, usagePercentPerPreset[presetIndex] * environmentPercentages[DataLoggingEnvironmentType.SpeechOnly]);
            }

            // Each helper is built from the same preset list, so every key found there also exists
            // in the matching weight dictionary.
            var quietComfortHelps = averageQuietGainReductions.ToDictionary(averageQuietGainReduction => averageQuietGainReduction.Key, averageQuietGainReduction => averageQuietGainReduction.Value * quietDictionary[averageQuietGainReduction.Key]);

            var machineNoiseComfortHelps = averageMachineNoiseGainReductions.ToDictionary(averageMachineNoiseGainReduction => averageMachineNoiseGainReduction.Key, averageMachineNoiseGainReduction => averageMachineNoiseGainReduction.Value * machineDictionary[averageMachineNoiseGainReduction.Key]);

            var noiseManagementComfortHelps = averageNoiseManagementGainReductions.ToDictionary(averageNoiseGainReduction => averageNoiseGainReduction.Key, averageNoiseGainReduction => averageNoiseGainReduction.Value * noiseManagementDictionary[averageNoiseGainReduction.Key]);

            var speechNoiseComfortHelps = averageSpeechOtherNoiseGainReductions.ToDictionary(averageSpeechGainReduction => averageSpeechGainReduction.Key, averageSpeechGainReduction => averageSpeechGainReduction.Value * speechDictionary[averageSpeechGainReduction.Key]);

            // Adds the four environment totals into a single figure.
            return quietComfortHelps.Values.Sum() + machineNoiseComfortHelps.Values.Sum() + noiseManagementComfortHelps.Values.Sum() + speechNoiseComfortHelps.Values.Sum();
        }

        /// <summary>
        /// Returns the sum over presets of directional percentage × percentage of time in that
        /// preset, or 0 when either data-log dependency is missing.
        /// </summary>
        public double GetPercentImprovementInFocus()
        {
            if (_basicDataLogService == null || _dataLogServicePresets == null)
            {
                return 0;
            }

            var dataLogPresetIndexes = _dataLogServicePresets.SelectToArray(d => d.PresetIndex);
            var directionalPercentagePerPreset = _dataLogServicePresets.ToDictionary(dataLogServicePreset => dataLogServicePreset.PresetIndex, dataLogServicePreset => dataLogServicePreset.DirectionalPercentage);
            var percentageInPresetPerPreset = dataLogPresetIndexes.ToDictionary(presetIndex => presetIndex, presetIndex => _basicDataLogService.GetPercentageOfTimeInPreset(presetIndex));

            // Zip pairs the two Values collections by position; both dictionaries are filled from
            // the same preset sequence.
            return directionalPercentagePerPreset.Values.Zip(percentageInPresetPerPreset.Values, (d, t) => d * t).Sum();
        }

        /// <summary>
        /// Returns the sum over presets of (NoiseOnly share + SpeechOnly share) × percentage of
        /// time in the preset, or 0 when either data-log dependency is missing.
        /// </summary>
        public double GetPercentImprovementInSociability()
        {
            if (_basicDataLogService == null || _dataLogServicePresets == null)
            {
                return 0;
            }

            var usagePercentagePerPreset = _dataLogServicePresets.SelectToArray(d => d.PresetIndex).ToDictionary(presetIndex => presetIndex, presetIndex => _basicDataLogService.GetPercentageOfTimeInPreset(presetIndex));

            var environmentPercentagesPerPreset = new Dictionary<int, double>();
            foreach (var dataLogServicePreset in _dataLogServicePresets)
            {
                var precentagePerEnvironment = dataLogServicePreset.UsagePercentagePerEnvironmentType;
                var environmentPercentage = precentagePerEnvironment[DataLoggingEnvironmentType.NoiseOnly] + precentagePerEnvironment[DataLoggingEnvironmentType.SpeechOnly];
                environmentPercentagesPerPreset.Add(dataLogServicePreset.PresetIndex, environmentPercentage);
            }

            // Pairs values by position, as in focus; both dictionaries are filled in
            // _dataLogServicePresets order.
            return environmentPercentagesPerPreset.Values.Zip(usagePercentagePerPreset.Values, (d, t) => d * t).Sum();
        }

        public TimeSpan GetAverageDailyStreamingTime()
        {
            // Yields TimeSpan.Zero when the streaming log service is absent.
            return _streamingDataLogService?.AverageDailyStreamingUsage ?? TimeSpan.Zero;
        }

        public TimeSpan GetAverageHearingAidDailyUseTime()
        {
            // Yields TimeSpan.Zero rather than throwing when no basic data-log service was
            // supplied.
            if (_basicDataLogService == null)
            {
                return TimeSpan.Zero;
            }

            return _basicDataLogService.AverageDailyUsage;
        }

        public TimeSpan GetHearingAidUseTimeSinceDataLogReset()
        {
            // Same fallback as the daily-use getter.
            if (_basicDataLogService == null)
            {
                return TimeSpan.Zero;
            }

            return _basicDataLogService.TimeSinceDataLogWasLastReset;
        }

        public Task RefreshDataAsync()
        {
            // Returns a completed task when the basic service is absent, so callers can always
            // await the result.
            return _basicDataLogService?.RefreshDataLogAsync() ?? Task.CompletedTask;
        }

        /// <summary>
        /// Converts the fitted side's air-conduction thresholds to SPL on the requested grid. They
        /// are interpolated onto eight audiogram frequencies, offset per frequency by
        /// ansiCorrection, then linearly resampled, so bands outside 500–8000 Hz become zero.
        /// </summary>
        private Spectrum GetAirConductionSplSpectrum(SpectrumDefinition spectrumDefinition)
        {
            var audiogramFrequencies = new SpectrumDefinition(new[] {500, 1000, 1500, 2000, 3000, 4000, 6000, 8000});
            var ansiCorrection = new Spectrum(new[] {3.5, 5.5, 9.5, 9.0, 10.5, 15.0, 18.5, 22.9}, audiogramFrequencies);
            // Spectrum addition applies each correction to the threshold at the same audiogram
            // frequency.
            var airConductionThresholds = _patientInformationFeature.GetAudiogramForSide(_fittingConfigurationFeature.Side.Position.AsEnum()).AirConductionThresholds.ToInterpolatedSplSpectrum(audiogramFrequencies) + ansiCorrection;

            return airConductionThresholds.AdaptWithInterpolation(spectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.ReturnZero);
        }

        /// <summary>
        /// Maps each preset index to the absolute mean of NoiseManagementGainReductionPerChannel;
        /// comfort weights this by the SpeechOnly share.
        /// </summary>
        private IDictionary<int, double> GetAverageSpeechOtherNoiseGainReductions()
        {
            return _dataLogServicePresets.ToDictionary(dataLogServicePreset => dataLogServicePreset.PresetIndex, dataLogServicePreset => Math.Abs(dataLogServicePreset.NoiseManagementGainReductionPerChannel.Average()));
        }

        /// <summary>
        /// Maps each preset index to the absolute mean of NoiseOnlyGainReductionPerChannel; comfort
        /// weights this by the NoiseManagement share.
        /// </summary>
        private IDictionary<int, double> GetAverageNoiseManagementGainReductions()
        {
            return _dataLogServicePresets.ToDictionary(dataLogServicePreset => dataLogServicePreset.PresetIndex, dataLogServicePreset => Math.Abs(dataLogServicePreset.NoiseOnlyGainReductionPerChannel.Average()));
        }

        /// <summary>
        /// Absolute mean of per-channel machine-noise reductions per preset, so channels of
        /// opposite sign partly cancel before the sign is dropped.
        /// </summary>
        private IDictionary<int, double> GetAverageMachineNoiseGainReductions()
        {
            return _dataLogServicePresets.ToDictionary(dataLogServicePreset => dataLogServicePreset.PresetIndex, dataLogServicePreset => Math.Abs(dataLogServicePreset.MachineNoiseGainReductionPerChannel.Average()));
        }

        /// <summary>
        /// Absolute mean of per-channel quiet reductions per preset; for example, channels -4, -6
        /// and -2 give 4.
        /// </summary>
        private IDictionary<int, double> GetAverageQuietGainReductions()
        {
            return _dataLogServicePresets.ToDictionary(dataLogServicePreset => dataLogServicePreset.PresetIndex, dataLogServicePreset => Math.Abs(dataLogServicePreset.QuietGainReductionPerChannel.Average()));
        }
    }
}
