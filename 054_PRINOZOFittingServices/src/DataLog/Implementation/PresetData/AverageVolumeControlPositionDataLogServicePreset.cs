/*
 * Computes per-preset data-log statistics, either from device parameter values or from fixed
 * sample tables. LoadPresetData reads one batch of values for the identifiers built by
 * GetParameterIdentifiers into _parameterValues. From those counters it derives directional and
 * omnidirectional shares, a tick-weighted average input level, usage fractions per environment
 * type, per-environment volume control positions, a usage-weighted overall position, and then
 * gain-reduction sample counts and arrays. LoadSampleData fills the same results from hard-coded
 * tables keyed by preset index 0 to 3. Both paths share the usage dictionary and the
 * per-environment position dictionary, and usage fractions must be set before the volume control
 * average because an environment only counts when its usage is above zero.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public class AverageVolumeControlPositionDataLogServicePreset
        : DataLogServicePresetBase, IAverageVolumeControlPositionDataLogServicePreset
    {
        /// <summary>
        /// Optional. LoadPresetData skips the parameter read when this is null, and
        /// GetParameterIdentifiers, which dereferences it without a check, is only called inside
        /// that guard.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess _digitalParameterAccess;
        /// <summary>
        /// Its DynamicReserveGain position is subtracted from every firmware volume control average
        /// before conversion; a null DynamicReserveGain counts as 0.
        /// </summary>
        [NeedsDependency]
        private readonly IDynamicReserveGainAccess _dynamicReserveGainAccess;
        /// <summary>
        /// Optional. IsFrequencyTranslationActive reads it with a null-conditional, so a missing
        /// feature yields false.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;
        /// <summary>
        /// Set once in the constructor. It gates the extra high-frequency directionality identifier
        /// in GetParameterIdentifiers and the matching read in CalculateDirectionalityData, where
        /// those ticks count as omnidirectional.
        /// </summary>
        private readonly bool _supportsHighFrequencyDirectionality;
        /// <summary>
        /// True when the supported environment list contains Music. Together with a MusicTime
        /// identifier it decides whether music ticks are requested and read.
        /// </summary>
        private readonly bool _supportsMusicEnvironment;
        /// <summary>
        /// Gates the WindNoiseParallelTime identifier and the WindNoise usage fraction computed
        /// from it. It also chooses which terms ComputeCombinedEnvironmentPercentages subtracts
        /// when deriving Normal.
        /// </summary>
        private readonly bool _supportsWindNoiseParallelTicks;
        /// <summary>
        /// True when BinauralNoiseReduction is a supported environment; gates the binaural
        /// active-time identifier and its usage fraction.
        /// </summary>
        private readonly bool _supportsBinauralSpeechInNoise;
        /// <summary>
        /// Supplies the gain position map used to turn firmware values into positions, and the gain
        /// adjustment passed to the weighted-average lookup.
        /// </summary>
        [NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;
        /// <summary>
        /// Tick-weighted mean of the representative decibel levels, zeroed when there is too little
        /// logged data; see CalculateAverageInputLevel.
        /// </summary>
        private double _averageInputLevel;
        /// <summary>
        /// Overall volume control position, or -1 when no environment had usable data. The public
        /// property also reports -1 while the parent log lacks sufficient data.
        /// </summary>
        private int _averageVolumeControlPosition;
        /// <summary>
        /// Written together with _averageVolumeControlPosition in every branch of this class that
        /// sets it, and false whenever that field was last set to -1 here.
        /// </summary>
        private bool _isVolumeControlPositionValid;
        /// <summary>
        /// Gain-reduction sample counters per environment. GetGainReductionSampleCounts reads them
        /// from the parameter values, and sample data forces them to 1.
        /// HasValidGainReductionSampleCount requires the relevant counter to be above zero.
        /// </summary>
        private double _machineNoiseGainReductionSampleCount;
        private double _noiseOnlyGainReductionSampleCount;
        private double _quietGainReductionSampleCount;
        private double _speechInNoiseGainReductionSampleCount;
        /// <summary>
        /// Volume control sample counters per environment. IsEnvironmentVolumeControlDataValid
        /// treats an environment as usable only when its counter is above zero. They are read as
        /// whole numbers with Convert.ToInt32 but stored as double.
        /// </summary>
        private double _volumeControlMachineNoiseCount;
        /// <summary>
        /// Read only when Music is a supported environment; otherwise it keeps its previous value,
        /// which starts at 0.
        /// </summary>
        private double _volumeControlMusicCount;
        private double _volumeControlNoiseOnlyCount;
        private double _volumeControlQuietCount;
        private double _volumeControlSpeechCount;
        private double _volumeControlSpeechNoiseCount;
        private double _volumeControlWindNoiseCount;
        private double _windNoiseGainReductionSampleCount;

        /// <summary>
        /// Sample usage fractions per environment, keyed by preset index 0 to 3.
        /// LoadSampleEnvironmentPercentageData copies the entry for each supported environment. A
        /// preset index or supported type absent here therefore makes the Dictionary indexer throw
        /// KeyNotFoundException. Preset 3 is all zeros, so none of its environments pass the
        /// usage-above-zero checks.
        /// </summary>
        protected readonly IDictionary<int, Dictionary<DataLoggingEnvironmentType, double>>
            _simulatedEnvironmentUsagePercentagePerPreset =
                new Dictionary<int, Dictionary<DataLoggingEnvironmentType, double>>
                {
                    [0] = new Dictionary<DataLoggingEnvironmentType, double>
                    {
                        [DataLoggingEnvironmentType.NoiseOnly] = 0.02,
                        [DataLoggingEnvironmentType.MachineNoise] = 0.01,
                        [DataLoggingEnvironmentType.NoiseManagement] = 0.52,
                        [DataLoggingEnvironmentType.Quiet] = 0.15,
                        [DataLoggingEnvironmentType.Normal] = 0,
                        [DataLoggingEnvironmentType.SpeechOnly] = 0.29,
                        [DataLoggingEnvironmentType.WindNoise] = 0.01,
                        [DataLoggingEnvironmentType.Music] = 0.01,
                        [DataLoggingEnvironmentType.BinauralNoiseReduction] = 0.05
                    },
                    [1] = new Dictionary<DataLoggingEnvironmentType, double>
                    {
                        [DataLoggingEnvironmentType.NoiseOnly] = 0.01,
                        [DataLoggingEnvironmentType.MachineNoise] = 0.01,
                        [DataLoggingEnvironmentType.NoiseManagement] = 0.41,
                        [DataLoggingEnvironmentType.Quiet] = 0.39,
                        [DataLoggingEnvironmentType.Normal] = 0,
                        [DataLoggingEnvironmentType.SpeechOnly] = 0.17,
                        [DataLoggingEnvironmentType.WindNoise] = 0.01,
                        [DataLoggingEnvironmentType.Music] = 0.01,
                        [DataLoggingEnvironmentType.BinauralNoiseReduction] = 0.1
                    },
                    [2] = new Dictionary<DataLoggingEnvironmentType, double>
                    {
                        [DataLoggingEnvironmentType.NoiseOnly] = 0.01,
                        [DataLoggingEnvironmentType.MachineNoise] = 0.02,
                        [DataLoggingEnvironmentType.NoiseManagement] = 0.59,
                        [DataLoggingEnvironmentType.Quiet] = 0.21,
                        [DataLoggingEnvironmentType.Normal] = 0,
                        [DataLoggingEnvironmentType.SpeechOnly] = 0.16,
                        [DataLoggingEnvironmentType.WindNoise] = 0.01,
                        [DataLoggingEnvironmentType.Music] = 0.01,
                        [DataLoggingEnvironmentType.BinauralNoiseReduction] = 0.15
                    },
                    [3] = new Dictionary<DataLoggingEnvironmentType, double>
                    {
                        [DataLoggingEnvironmentType.NoiseOnly] = 0,
                        [DataLoggingEnvironmentType.MachineNoise] = 0,
                        [DataLoggingEnvironmentType.NoiseManagement] = 0,
                        [DataLoggingEnvironmentType.Quiet] = 0,
                        [DataLoggingEnvironmentType.Normal] = 0,
                        [DataLoggingEnvironmentType.SpeechOnly] = 0,
                        [DataLoggingEnvironmentType.WindNoise] = 0,
                        [DataLoggingEnvironmentType.Music] = 0,
                        [DataLoggingEnvironmentType.BinauralNoiseReduction] = 0
                    }
                };

        /* Preset index to simulated data */
        private readonly IDictionary<int, double[]> _simulatedDirectionalityDataPerPreset =
            new Dictionary<int, double[]>
            {
                [0] = new[] { 0.74, 0.26 },
                [1] = new[] { 0.79, 0.21 },
                [2] = new[] { 0.77, 0.23 },
                [3] = new[] { 0.84, 0.16 }
            };

        /// <summary>
        /// Sample positions for PresetIndex 0, selected in
        /// LoadSampleVolumeControlPositionPerEnvironmentType. Only these six environments receive a
        /// value; Music is set separately in LoadSampleVolumeControlData.
        /// </summary>
        private readonly IDictionary<DataLoggingEnvironmentType, double>
            _simulatedVolumeControlPositionPerEnvironmentTypePreset1 =
                new Dictionary<DataLoggingEnvironmentType, double>
                {
                    [DataLoggingEnvironmentType.MachineNoise] = 4,
                    [DataLoggingEnvironmentType.NoiseManagement] = 3,
                    [DataLoggingEnvironmentType.NoiseOnly] = 5,
                    [DataLoggingEnvironmentType.Quiet] = 4,
                    [DataLoggingEnvironmentType.SpeechOnly] = 3,
                    [DataLoggingEnvironmentType.WindNoise] = 4
                };

        /// <summary>
        /// Sample positions for PresetIndex 1.
        /// </summary>
        private readonly IDictionary<DataLoggingEnvironmentType, double>
            _simulatedVolumeControlPositionPerEnvironmentTypePreset2 =
                new Dictionary<DataLoggingEnvironmentType, double>
                {
                    [DataLoggingEnvironmentType.MachineNoise] = 3,
                    [DataLoggingEnvironmentType.NoiseManagement] = 7,
                    [DataLoggingEnvironmentType.NoiseOnly] = 3,
                    [DataLoggingEnvironmentType.Quiet] = 6,
                    [DataLoggingEnvironmentType.SpeechOnly] = 6,
                    [DataLoggingEnvironmentType.WindNoise] = 8
                };

        /// <summary>
        /// Sample positions for the default branch of the selection switch. That branch is reached
        /// only for PresetIndex 2, because its caller runs only for indices 0 to 2.
        /// </summary>
        private readonly IDictionary<DataLoggingEnvironmentType, double>
            _simulatedVolumeControlPositionPerEnvironmentTypePreset3 =
                new Dictionary<DataLoggingEnvironmentType, double>
                {
                    [DataLoggingEnvironmentType.MachineNoise] = 4,
                    [DataLoggingEnvironmentType.NoiseManagement] = 4,
                    [DataLoggingEnvironmentType.NoiseOnly] = 3,
                    [DataLoggingEnvironmentType.Quiet] = 4,
                    [DataLoggingEnvironmentType.SpeechOnly] = 5,
                    [DataLoggingEnvironmentType.WindNoise] = 4
                };

        /// <summary>
        /// Per-environment positions, filled from device values in
        /// CalculateVolumeControlDataPerEnvironmentType or from the sample tables; -1 marks an
        /// environment without usable data. GetAverageVolumeControlPositionPerEnvironmentType hands
        /// out this same instance.
        /// </summary>
        private readonly IDictionary<DataLoggingEnvironmentType, double>
            _averageVolumeControlPositionPerEnvironmentType =
                new Dictionary<DataLoggingEnvironmentType, double>();

        /// <summary>
        /// Representative level in dB for each firmware input band, used as the weighted value in
        /// CalculateAverageInputLevel. For example, Between40and45 counts as 42.5, while the
        /// open-ended bands use 35.0 and 95.0.
        /// </summary>
        private readonly IDictionary<FirmwareInputLevel, double> _firmwareInputLevelDecibels =
            new Dictionary<FirmwareInputLevel, double>
            {
                [FirmwareInputLevel.Below40] = 35.0,
                [FirmwareInputLevel.Between40and45] = 42.5,
                [FirmwareInputLevel.Between45and50] = 47.5,
                [FirmwareInputLevel.Between50and55] = 52.6,
                [FirmwareInputLevel.Between55and60] = 57.5,
                [FirmwareInputLevel.Between60and65] = 62.5,
                [FirmwareInputLevel.Between65and70] = 67.5,
                [FirmwareInputLevel.Between70and75] = 72.5,
                [FirmwareInputLevel.Between75and80] = 77.5,
                [FirmwareInputLevel.Between80and85] = 82.5,
                [FirmwareInputLevel.Between85and90] = 87.5,
                [FirmwareInputLevel.Above90] = 95.0
            };

        /// <summary>
        /// Everything except supportsHighFrequencyDirectionality goes to the base constructor. The
        /// flags this class consults while building identifiers and percentages are cached below.
        /// </summary>
        public AverageVolumeControlPositionDataLogServicePreset(int presetIndex, 
                                                                IBasicDataLogService parentDataLog,
                                                                IEnumerable<DataLoggingEnvironmentType> supportedEnvironmentTypes, 
                                                                bool supportsHighFrequencyDirectionality,
                                                                int numberOfChannels, 
                                                                bool isHidden,
                                                                Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator,
                                                                bool supportsWindNoiseParallelTicks,
                                                                bool supportsNoiseInSpeechParameters,
                                                                bool isPiccolo,
                                                                IDataLogPresetParameterIdProvider presetParameterIdProvider,
                                                                IEnumerable<Type> serializableTypesOverride = null) :
            base(presetIndex,
                 parentDataLog,
                 supportedEnvironmentTypes,
                 numberOfChannels,
                 isHidden,
                 getGainReductionCalculator,
                 supportsWindNoiseParallelTicks,
                 supportsNoiseInSpeechParameters,
                 isPiccolo,
                 presetParameterIdProvider,
                 serializableTypesOverride)
        {
            _supportsHighFrequencyDirectionality = supportsHighFrequencyDirectionality;
            _supportsWindNoiseParallelTicks = supportsWindNoiseParallelTicks;
            // Music and binaural support are derived from the supported list rather than passed
            // in, so they cannot disagree with the environments the base was given.
            _supportsMusicEnvironment = supportedEnvironmentTypes.Contains(DataLoggingEnvironmentType.Music);
            _supportsBinauralSpeechInNoise = supportedEnvironmentTypes.Contains(DataLoggingEnvironmentType.BinauralNoiseReduction);
        }

        /// <summary>
        /// Written by LoadPresetData and LoadSampleData. It is 0.0 until one of them runs, or when
        /// no input ticks were logged.
        /// </summary>
        public override double AverageInputLevel => _averageInputLevel;

        /// <summary>
        /// Reports -1 while the parent log lacks sufficient data, even if a valid position was
        /// calculated. IsVolumeControlPositionValid is not gated the same way.
        /// </summary>
        public override int AverageVolumeControlPosition =>
            _parentDataLog.HasSufficientData ? _averageVolumeControlPosition : -1;

        /// <summary>
        /// Not an override. It exposes the same dictionary-or-base result as the protected method
        /// below.
        /// </summary>
        public IDictionary<DataLoggingEnvironmentType, double> AverageVolumeControlPositionPerEnvironmentType =>
            GetAverageVolumeControlPositionPerEnvironmentType();

        public override bool IsVolumeControlPositionValid => _isVolumeControlPositionValid;

        /// <summary>
        /// Returns 0.0 instead of failing when the parent has no usage entry for this preset.
        /// </summary>
        protected override double FractionalTimeInThisPreset =>
            _parentDataLog.PresetUsagePercentages.ContainsKey(PresetIndex) ? _parentDataLog.PresetUsagePercentages[PresetIndex] : 0.0;

        /// <summary>
        /// False when the feature is absent or this preset's translation switch is not on. When the
        /// feature exists, PresetIndex must be a valid index into FeaturePresets.
        /// </summary>
        protected override bool IsFrequencyTranslationActive =>
            _frequencyTranslationFeature?.FeaturePresets[PresetIndex].IsFrequencyTranslationEnabled.Position == true;

        /// <summary>
        /// Usage as a whole percent, rounded down: 0.257 gives 25. Unlike
        /// FractionalTimeInThisPreset, it indexes PresetUsagePercentages without a ContainsKey
        /// check. Any value below 0.01 floors to 0, which makes GetValueBasedOnDataAmountLogged
        /// zero its inputs.
        /// </summary>
        protected override double RatioOfTimeInThisPreset =>
            Math.Floor(_parentDataLog.PresetUsagePercentages[PresetIndex] * 100);

        /// <summary>
        /// True only when the aid has exactly two presets and the one at index 1 is a telecoil
        /// environment. The sample loaders use it to leave out non-quiet data.
        /// </summary>
        private bool AidHasTwoPresetsAndPresetTwoIsACoilEnvironment =>
            _parentDataLog.Presets.Count == 2 && _environmentsFeature.FeaturePresets[1].Environment.Position.IsTelecoilEnvironment;

        /// <summary>
        /// Usage-weighted mean of the per-environment positions, counting only environments with a
        /// positive volume control counter and positive usage; all others are set to -1 in the
        /// per-environment dictionary. Example: Quiet 4 with usage 0.2 and SpeechOnly 6 with usage
        /// 0.3 give (0.8 + 1.8) / 0.5 = 5.2, which is then snapped to a gain position. Environments
        /// outside the validity switch, such as Normal, always get -1.
        /// </summary>
        protected override void CalculateAverageVolumeControlPosition()
        {
            var weightedVolumeControlPositionsAccrossEnvironments = 0.0;
            var totalPercentages = 0.0;
            foreach (var envType in _supportedEnvironmentTypes)
                if (IsEnvironmentVolumeControlDataValid(envType))
                {
                    // Each environment that passes the check must already have an entry in the
                    // per-environment dictionary, because it is read with the indexer.
                    weightedVolumeControlPositionsAccrossEnvironments +=
                        _averageVolumeControlPositionPerEnvironmentType[envType] * UsagePercentagePerEnvironmentType[envType];
                    totalPercentages += UsagePercentagePerEnvironmentType[envType];
                }
                else
                {
                    _averageVolumeControlPositionPerEnvironmentType[envType] = -1;
                }

            // Dividing by the summed usage of only the counted environments renormalises the
            // weights, so skipped environments do not pull the mean toward zero. With none
            // counted, the position becomes -1 and invalid.
            if (totalPercentages > 0)
            {
                var weightedVolumeControlGainPosition =
                    weightedVolumeControlPositionsAccrossEnvironments / totalPercentages;

                // The fractional mean is turned into an actual position of the volume control gain
                // by the inherited lookup.
                _averageVolumeControlPosition =
                    FindNearestVolumeControlGainPositionForWeightedAverage(_volumeControlFeature.Gain,
                                                                           weightedVolumeControlGainPosition);
                _isVolumeControlPositionValid = true;
            }
            else
            {
                _averageVolumeControlPosition = -1;
                _isVolumeControlPositionValid = false;
            }
        }

        /// <summary>
        /// Once the parent has sufficient data, returns the internal dictionary itself, not a copy,
        /// so callers see later recalculations and can change it. Otherwise the base result is
        /// used.
        /// </summary>
        protected override IDictionary<DataLoggingEnvironmentType, double>
            GetAverageVolumeControlPositionPerEnvironmentType()
        {
            return _parentDataLog.HasSufficientData
                       ? _averageVolumeControlPositionPerEnvironmentType
                       : base.GetAverageVolumeControlPositionPerEnvironmentType();
        }

        /// <summary>
        /// Builds the identifiers for the single ReadValues call in LoadPresetData: forty
        /// always-present ones, plus optional ones chosen by flag or availability. The Calculate
        /// methods index _parameterValues by these identifiers, so any identifier they read needs
        /// to be listed here under the same condition.
        /// </summary>
        protected virtual IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers()
        {
            var result = new List<ParameterIdentifier>
            {
                _presetParameterIdProvider.NoiseManagementGain,
                _presetParameterIdProvider.MachineNoiseGain,
                _presetParameterIdProvider.WindNoiseGain,
                _presetParameterIdProvider.QuietGain,
                _presetParameterIdProvider.NoiseSampleCount,
                _presetParameterIdProvider.MachineNoiseSampleCount,
                _presetParameterIdProvider.SpeechAndNoiseSampleCount,
                _presetParameterIdProvider.QuietSampleCount,
                _presetParameterIdProvider.WindSampleCount,
                _presetParameterIdProvider.DirectionalityMode,
                _presetParameterIdProvider.OmniMode,
                _presetParameterIdProvider.InputBelow40,
                _presetParameterIdProvider.InputBetween40And45,
                _presetParameterIdProvider.InputBetween45And50,
                _presetParameterIdProvider.InputBetween50And55,
                _presetParameterIdProvider.InputBetween55And60,
                _presetParameterIdProvider.InputBetween60And65,
                _presetParameterIdProvider.InputBetween65And70,
                _presetParameterIdProvider.InputBetween70And75,
                _presetParameterIdProvider.InputBetween75And80,
                _presetParameterIdProvider.InputBetween80And85,
                _presetParameterIdProvider.InputBetween85And90,
                _presetParameterIdProvider.InputAbove90,
                _presetParameterIdProvider.MachineNoiseTime,
                _presetParameterIdProvider.SpeechTime,
                _presetParameterIdProvider.SpeechInNoiseTime,
                _presetParameterIdProvider.OtherNoiseTime,
                _presetParameterIdProvider.QuietTime,
                _presetParameterIdProvider.AverageQuietVolumePosition,
                _presetParameterIdProvider.AverageMachineNoiseVolumePosition,
                _presetParameterIdProvider.AverageOtherNoiseVolumePosition,
                _presetParameterIdProvider.AverageSpeechVolumePosition,
                _presetParameterIdProvider.AverageSpeechNoiseVolumePosition,
                _presetParameterIdProvider.AverageWindVolumePosition,
                _presetParameterIdProvider.VolumeControlQuietCount,
                _presetParameterIdProvider.VolumeControlSpeechCount,
                _presetParameterIdProvider.VolumeControlSpeechNoiseCount,
                _presetParameterIdProvider.VolumeControlNoiseOnlyCount,
                _presetParameterIdProvider.VolumeControlWindNoiseCount,
                _presetParameterIdProvider.VolumeControlMachineNoiseCount
            };

            // Nullable identifiers are only requested when the provider has them;
            // CalculateEnvironmentPercentageData checks HasValue the same way before reading.
            if (_presetParameterIdProvider.SpeechInOtherNoiseTime.HasValue)
                result.Add(_presetParameterIdProvider.SpeechInOtherNoiseTime.Value);

            if (_presetParameterIdProvider.WindNoiseOnlyTime.HasValue)
                result.Add(_presetParameterIdProvider.WindNoiseOnlyTime.Value);

            // Read in CalculateDirectionalityData under the same flag.
            if (_supportsHighFrequencyDirectionality)
                result.Add(_presetParameterIdProvider.HighFrequencyDirectionalityMode);

            // Read in CalculateEnvironmentPercentageData under the same flag to give the WindNoise
            // fraction.
            if (_supportsWindNoiseParallelTicks)
                result.Add(_presetParameterIdProvider.WindNoiseParallelTime);

            // Needs both music support and a MusicTime identifier, matching the pair of checks
            // around the MusicTime read.
            if (_supportsMusicEnvironment)
                if (_presetParameterIdProvider.MusicTime.HasValue)
                    result.Add(_presetParameterIdProvider.MusicTime.Value);

            // CalculateEnvironmentPercentageData still checks ContainsKey for this identifier and
            // falls back to a fraction of 0.
            if (_supportsBinauralSpeechInNoise)
                result.Add(_presetParameterIdProvider.BinauralSpeechInNoiseActiveTime);

            // Gain-reduction parameter supplied by the base; CalculateGainReductionData maps it.
            result.Add(_speechOtherNoiseGainParam);

            /* Add music average volume control position parameter if we have it */
            if (_digitalParameterAccess.AvailableSimpleParameterNames.Contains(_presetParameterIdProvider.AverageMusicVolumePosition))
            {
                // The average music position and the music counter are added as a pair, and only
                // when AvailableSimpleParameterNames contains the average music position
                // identifier.
                result.Add(_presetParameterIdProvider.AverageMusicVolumePosition);
                result.Add(_presetParameterIdProvider.VolumeControlMusicCount);
            }

            return result;
        }

        /// <summary>
        /// Gain-reduction data counts for an environment only when its sample counter and its usage
        /// fraction are both above zero. NoiseManagement uses the speech-and-noise counter. Types
        /// outside the switch, such as SpeechOnly or Music, always return false.
        /// </summary>
        protected override bool HasValidGainReductionSampleCount(DataLoggingEnvironmentType envType)
        {
            var hasValidCount = false;

            switch (envType)
            {
                case DataLoggingEnvironmentType.NoiseOnly:
                    hasValidCount = _noiseOnlyGainReductionSampleCount > 0;
                    break;

                case DataLoggingEnvironmentType.MachineNoise:
                    hasValidCount = _machineNoiseGainReductionSampleCount > 0;
                    break;

                case DataLoggingEnvironmentType.NoiseManagement:
                    hasValidCount = _speechInNoiseGainReductionSampleCount > 0;
                    break;

                case DataLoggingEnvironmentType.Quiet:
                    hasValidCount = _quietGainReductionSampleCount > 0;
                    break;

                case DataLoggingEnvironmentType.WindNoise:
                    hasValidCount = _windNoiseGainReductionSampleCount > 0;
                    break;
            }

            // Evaluated even when the switch left false, so the usage entry for envType is looked
            // up for every type passed in.
            hasValidCount &= UsagePercentagePerEnvironmentType[envType] > 0;
            return hasValidCount;
        }

        /// <summary>
        /// Order matters. The parameter read feeds every step, input ticks are stored before their
        /// average is taken, and usage fractions come before the volume control average because
        /// validity needs usage above zero.
        /// </summary>
        protected override void LoadPresetData()
        {
            // Without the optional access, the read is skipped and the steps below work on
            // whatever _parameterValues and _gainReductionCalculator already hold.
            if (_digitalParameterAccess != null)
            {
                _parameterValues = _digitalParameterAccess.ReadValues(GetParameterIdentifiers(), true, true);               
                // The calculator is built from the freshly read values, so it must be created
                // after ReadValues and before CalculateGainReductionData uses it.
                _gainReductionCalculator = _getGainReductionCalculator(_parameterValues, _presetParameterIdProvider.QuietGain, _isDataSimulated, _numberOfChannels, PresetIndex);
            }

            CalculateDirectionalityData();
            CalculateFirmwareInputLevelData();
            // Needs the ticks that CalculateFirmwareInputLevelData has just stored.
            _averageInputLevel = CalculateAverageInputLevel();

            CalculateEnvironmentPercentageData();
            CalculateVolumeControlDataPerEnvironmentType();
            // Telecoil presets skip the weighted average.
            // CalculateVolumeControlDataPerEnvironmentType has already set their overall position
            // from the quiet data alone, and the weighted average would replace that value.
            if (!_environmentsFeature.FeaturePresets[PresetIndex].Environment.Position.IsTelecoilEnvironment)
                CalculateAverageVolumeControlPosition();
            
            // Sample counts are read after the volume control steps;
            // HasValidGainReductionSampleCount relies on them, not on the volume control counters.
            GetGainReductionSampleCounts();
            CalculateGainReductionData();
        }

        /// <summary>
        /// The base loader runs first. CalculateAverageInputLevel then reads
        /// _firmwareInputLevelTicks, so those ticks must already be in place.
        /// </summary>
        protected override void LoadSampleData()
        {
            base.LoadSampleData();

            _averageInputLevel = CalculateAverageInputLevel();
            LoadSampleGainReductionArrays();
            // Sample usage fractions must be loaded before LoadSampleVolumeControlData, whose
            // weighted average skips environments with zero usage.
            LoadSampleEnvironmentPercentageData();
            LoadSampleDirectionalityData();
            LoadSampleVolumeControlData();
        }

        /// <summary>
        /// Copies this preset's simulated tick count for every FirmwareInputLevel value, so the
        /// simulated table needs an entry for each level under PresetIndex.
        /// </summary>
        protected override void PopulateSimulatedFirmwareInputLevelTicksData()
        {
            foreach (FirmwareInputLevel firmwareInputLevel in Enum.GetValues(typeof(FirmwareInputLevel)))
                _firmwareInputLevelTicks[firmwareInputLevel] =
                    _simulatedFirmwareInputLevelsPerPreset[PresetIndex][firmwareInputLevel];
        }

        /// <summary>
        /// Tick-weighted mean of the band levels. Example: 10 ticks Below40 (35.0) and 30 ticks
        /// Between60and65 (62.5) give (350 + 1875) / 40 = 55.625 dB. With no ticks at all it
        /// returns 0.0 without dividing.
        /// </summary>
        private double CalculateAverageInputLevel()
        {
            var inputTotals = 0.0;
            var totalTicks = 0.0;
            foreach (FirmwareInputLevel inputLevel in Enum.GetValues(typeof(FirmwareInputLevel)))
            {
                inputTotals += _firmwareInputLevelTicks[inputLevel] * _firmwareInputLevelDecibels[inputLevel];
                totalTicks += _firmwareInputLevelTicks[inputLevel];
            }
            return totalTicks != 0 ? GetValueBasedOnDataAmountLogged(inputTotals / totalTicks) : 0.0;
        }

        /// <summary>
        /// Splits logged ticks into directional and omnidirectional shares; when supported,
        /// high-frequency directionality ticks count on the omnidirectional side. Example: 30
        /// directional, 50 omni and 20 high-frequency give 0.3 directional and 0.7 omnidirectional.
        /// With no ticks both shares are 0.
        /// </summary>
        private void CalculateDirectionalityData()
        {
            var directionalModeValue =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.DirectionalityMode],
                                CultureInfo.InvariantCulture);
            var omnidirectionalModeValue =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.OmniMode], CultureInfo.InvariantCulture);
            var directionalTotal = (double)directionalModeValue;
            var omnidirectionalTotal = (double)omnidirectionalModeValue;
            if (_supportsHighFrequencyDirectionality)
            {
                var highFrequencyDirectionalityModeValue =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.HighFrequencyDirectionalityMode],
                                    CultureInfo.InvariantCulture);
                omnidirectionalTotal += highFrequencyDirectionalityModeValue;
            }
            var directionalAndOmnidirectionalTotal = directionalTotal + omnidirectionalTotal;
            double directionalityPercentage;
            double omnidirectionalityPercentage;
            if (directionalAndOmnidirectionalTotal == 0.0)
            {
                directionalityPercentage = 0.0;
                omnidirectionalityPercentage = 0.0;
            }
            else
            {
                directionalityPercentage = directionalTotal / directionalAndOmnidirectionalTotal;
                omnidirectionalityPercentage = omnidirectionalTotal / directionalAndOmnidirectionalTotal;
            }

            // Both shares go through GetValueBasedOnDataAmountLogged, so they read 0 when the
            // parent log is short on data or this preset was used less than 1 percent of the time.
            OmniDirectionalPercentage = GetValueBasedOnDataAmountLogged(omnidirectionalityPercentage);
            DirectionalPercentage = GetValueBasedOnDataAmountLogged(directionalityPercentage);
        }

        /// <summary>
        /// Turns environment time counters into fractions of the summed quiet, speech,
        /// speech-in-other-noise, speech-in-noise, other-noise and machine-noise time. Music,
        /// binaural and parallel wind ticks are divided by that same sum but are not part of it.
        /// Example: quiet 200, speech 300, speech-in-noise 400, other noise 50 and machine noise 50
        /// give Quiet 0.2, SpeechOnly 0.3, NoiseManagement 0.4, NoiseOnly 0.05 and MachineNoise
        /// 0.05.
        /// </summary>
        private void CalculateEnvironmentPercentageData()
        {
            double machineNoiseValue;
            double speechWithNoiseTopicChandelOtherNoiseValue = 0;
            double speechValue;
            double otherNoiseValue;
            double quietValue;
            double musicValue = 0;

            machineNoiseValue =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.MachineNoiseTime],
                                CultureInfo.InvariantCulture);

            // Read only when the provider has this identifier; otherwise the value stays 0 and
            // adds nothing to the total.
            if (_presetParameterIdProvider.SpeechInOtherNoiseTime.HasValue)
            {
                speechWithNoiseTopicChandelOtherNoiseValue =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.SpeechInOtherNoiseTime.Value],
                                    CultureInfo.InvariantCulture);
            }
            var speechInNoiseValue =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.SpeechInNoiseTime],
                                CultureInfo.InvariantCulture);
            speechValue = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.SpeechTime],
                                          CultureInfo.InvariantCulture);
            otherNoiseValue = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.OtherNoiseTime],
                                              CultureInfo.InvariantCulture);
            quietValue = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.QuietTime],
                                         CultureInfo.InvariantCulture);

            // Music ticks count only when the provider has the identifier and Music is supported.
            // With the identifier but no support, the Music fraction below is written as 0.
            if (_presetParameterIdProvider.MusicTime.HasValue)
            {
                musicValue = _supportsMusicEnvironment
                                 ? Convert.ToInt32(_parameterValues[_presetParameterIdProvider.MusicTime.Value],
                                                   CultureInfo.InvariantCulture)
                                 : 0;
            }
            // Sum of the six categories, passed through LimitByLowerBound(1.0) and then used as
            // the divisor for every fraction below.
            double timeInSeconds = (quietValue + speechValue + speechWithNoiseTopicChandelOtherNoiseValue +
                                    speechInNoiseValue + otherNoiseValue +
                                    machineNoiseValue).LimitByLowerBound(1.0);

            // With the speech-in-other-noise counter present, NoiseManagement combines both kinds
            // of speech in noise.
            if (_presetParameterIdProvider.SpeechInOtherNoiseTime.HasValue)
            {
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseManagement] =
                    (speechWithNoiseTopicChandelOtherNoiseValue + speechInNoiseValue) / timeInSeconds;
            }
            else
            {
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseManagement] = speechInNoiseValue /
                    timeInSeconds;
            }
            _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.SpeechOnly] = speechValue / timeInSeconds;
            _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseOnly] = otherNoiseValue / timeInSeconds;
            _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Quiet] = quietValue / timeInSeconds;
            _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.MachineNoise] = machineNoiseValue /
                timeInSeconds;

            if (_presetParameterIdProvider.MusicTime.HasValue)
            {
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Music] = musicValue / timeInSeconds;
            }

            // The binaural identifier is requested under this same flag, but its value is still
            // looked up with ContainsKey and treated as 0 when absent.
            if (_supportsBinauralSpeechInNoise)
            {
                if (_parameterValues.ContainsKey(_presetParameterIdProvider.BinauralSpeechInNoiseActiveTime))
                {
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.BinauralNoiseReduction] = 
                        Convert.ToInt32(_parameterValues[_presetParameterIdProvider.BinauralSpeechInNoiseActiveTime], CultureInfo.InvariantCulture) / timeInSeconds;
                }
                else 
                {
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.BinauralNoiseReduction] = 0;
                }
            }

            // Without parallel wind ticks, the WindNoise fraction is not written here and keeps
            // whatever the usage dictionary already holds.
            if (_supportsWindNoiseParallelTicks)
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.WindNoise] = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.WindNoiseParallelTime], CultureInfo.InvariantCulture) / timeInSeconds;

            // Runs after every raw fraction is in place, because it derives Normal from them and
            // merges some categories.
            ComputeCombinedEnvironmentPercentages();
        }

        /// <summary>
        /// Reads the twelve input-band counters into _firmwareInputLevelTicks, then lets the
        /// inherited percentage calculation work from those ticks.
        /// </summary>
        private void CalculateFirmwareInputLevelData()
        {
            int iolp = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBelow40], CultureInfo.InvariantCulture);
            int iolp1 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween40And45], CultureInfo.InvariantCulture);
            int iolp2 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween45And50], CultureInfo.InvariantCulture);
            int iolp3 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween50And55], CultureInfo.InvariantCulture);
            int iolp4 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween55And60], CultureInfo.InvariantCulture);
            int iolp5 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween60And65], CultureInfo.InvariantCulture);
            int iolp6 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween65And70], CultureInfo.InvariantCulture);
            int iolp7 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween70And75], CultureInfo.InvariantCulture);
            int iolp8 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween75And80], CultureInfo.InvariantCulture);
            int iolp9 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween80And85], CultureInfo.InvariantCulture);
            int iolp10 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputBetween85And90], CultureInfo.InvariantCulture);
            int iolp11 = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.InputAbove90], CultureInfo.InvariantCulture);
            _firmwareInputLevelTicks[FirmwareInputLevel.Below40] = iolp;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between40and45] = iolp1;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between45and50] = iolp2;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between50and55] = iolp3;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between55and60] = iolp4;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between60and65] = iolp5;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between65and70] = iolp6;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between70and75] = iolp7;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between75and80] = iolp8;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between80and85] = iolp9;
            _firmwareInputLevelTicks[FirmwareInputLevel.Between85and90] = iolp10;
            _firmwareInputLevelTicks[FirmwareInputLevel.Above90] = iolp11;

            CalculateFirmwareInputLevelPercentages();
        }

        /// <summary>
        /// The calculator produces each gain-reduction array from a gain parameter identifier,
        /// mapped to _numberOfChannels. It needs the _gainReductionCalculator created in
        /// LoadPresetData.
        /// </summary>
        private void CalculateGainReductionData()
        {
            var gainReductionParamId = _presetParameterIdProvider.NoiseManagementGain;
            _noiseOnlyGainReduction = _gainReductionCalculator.MapToTierCorrectChannels(gainReductionParamId,
                                                                                        _numberOfChannels);

            gainReductionParamId = _speechOtherNoiseGainParam;

            _noiseManagementGainReduction = _gainReductionCalculator.MapToTierCorrectChannels(gainReductionParamId,
                                                                                              _numberOfChannels);

            gainReductionParamId = _presetParameterIdProvider.MachineNoiseGain;
            _machineNoiseGainReduction = _gainReductionCalculator.MapToTierCorrectChannels(gainReductionParamId,
                                                                                           _numberOfChannels);

            gainReductionParamId = _presetParameterIdProvider.WindNoiseGain;
            _windNoiseGainReduction = _gainReductionCalculator.MapToTierCorrectChannels(gainReductionParamId,
                                                                                        _numberOfChannels);

            gainReductionParamId = _presetParameterIdProvider.QuietGain;
            _quietGainReduction = _gainReductionCalculator.MapToTierCorrectChannels(gainReductionParamId,
                                                                                    _numberOfChannels);
        }

        /// <summary>
        /// Reads the firmware's averaged positions, removes the dynamic reserve gain offset, and
        /// converts each result to the nearest volume control position. Example: a firmware average
        /// of 12 with a reserve gain position of 2 becomes 10, then the position whose gain
        /// parameter value is closest to 10.
        /// </summary>
        private void CalculateVolumeControlDataPerEnvironmentType()
        {
            double averagePositionFirmwareValue = 0;
            var userAdjustmentFirmwareValue = _dynamicReserveGainAccess.DynamicReserveGain?.Position ?? 0;

            // Telecoil presets use only the quiet average, which becomes the overall position
            // directly; every per-environment entry is set to -1.
            if (_environmentsFeature.FeaturePresets[PresetIndex].Environment.Position.IsTelecoilEnvironment)
            {
                _volumeControlQuietCount =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.VolumeControlQuietCount], CultureInfo.InvariantCulture);
                if (_volumeControlQuietCount > 0)
                {
                    averagePositionFirmwareValue =
                        Convert.ToDouble(_parameterValues[_presetParameterIdProvider.AverageQuietVolumePosition],
                            CultureInfo.InvariantCulture);
                    averagePositionFirmwareValue -= userAdjustmentFirmwareValue;
                    // Convert.ToInt32 on the double rounds to the nearest integer, with halves
                    // going to even, so 10.5 becomes 10.
                    _averageVolumeControlPosition =
                        ConvertFirmwareValueToVolumeControlPosition(
                            Convert.ToInt32(averagePositionFirmwareValue, CultureInfo.InvariantCulture));
                    _isVolumeControlPositionValid = true;
                }
                else
                {
                    _averageVolumeControlPosition = -1;
                    _isVolumeControlPositionValid = false;
                }

                // Every supported environment is marked -1, so the per-environment view shows
                // nothing for telecoil presets.
                foreach (var environmentType in _supportedEnvironmentTypes) 
                    _averageVolumeControlPositionPerEnvironmentType[environmentType] = -1;
            }
            else
            {
                // Maps each environment to its firmware average identifier. Only supported
                // environments are read; supported ones missing from this map, such as Normal, are
                // left untouched.
                var averageVolumeControlPositionFirmwareValueLookup =
                    new Dictionary<DataLoggingEnvironmentType, ParameterIdentifier>
                    {
                        [DataLoggingEnvironmentType.MachineNoise] = _presetParameterIdProvider.AverageMachineNoiseVolumePosition,
                        [DataLoggingEnvironmentType.NoiseOnly] = _presetParameterIdProvider.AverageOtherNoiseVolumePosition,
                        [DataLoggingEnvironmentType.SpeechOnly] = _presetParameterIdProvider.AverageSpeechVolumePosition,
                        [DataLoggingEnvironmentType.NoiseManagement] = _presetParameterIdProvider.AverageSpeechNoiseVolumePosition,
                        [DataLoggingEnvironmentType.WindNoise] = _presetParameterIdProvider.AverageWindVolumePosition,
                        [DataLoggingEnvironmentType.Quiet] =  _presetParameterIdProvider.AverageQuietVolumePosition,
                        [DataLoggingEnvironmentType.Music] = _presetParameterIdProvider.AverageMusicVolumePosition,
                    };

                foreach (var kvp in averageVolumeControlPositionFirmwareValueLookup.Where(x => _supportedEnvironmentTypes.Contains(x.Key)))
                {
                    averagePositionFirmwareValue = Convert.ToDouble(_parameterValues[kvp.Value], CultureInfo.InvariantCulture);
                    averagePositionFirmwareValue -= userAdjustmentFirmwareValue;
                    _averageVolumeControlPositionPerEnvironmentType[kvp.Key] =
                        ConvertFirmwareValueToVolumeControlPosition(
                            Convert.ToInt32(averagePositionFirmwareValue, CultureInfo.InvariantCulture));
                }
                
                // The counters are read for every environment regardless of support, and all of
                // them are always requested. IsEnvironmentVolumeControlDataValid later needs them
                // above zero.
                _volumeControlQuietCount =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.VolumeControlQuietCount], CultureInfo.InvariantCulture);
                _volumeControlSpeechCount =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.VolumeControlSpeechCount], CultureInfo.InvariantCulture);
                _volumeControlSpeechNoiseCount = Convert.ToInt32(
                    _parameterValues[_presetParameterIdProvider.VolumeControlSpeechNoiseCount], CultureInfo.InvariantCulture);
                _volumeControlNoiseOnlyCount = Convert.ToInt32(
                    _parameterValues[_presetParameterIdProvider.VolumeControlNoiseOnlyCount], CultureInfo.InvariantCulture);
                _volumeControlWindNoiseCount =
                    Convert.ToInt32(_parameterValues[_presetParameterIdProvider.VolumeControlWindNoiseCount], CultureInfo.InvariantCulture);
                _volumeControlMachineNoiseCount = Convert.ToInt32(
                    _parameterValues[_presetParameterIdProvider.VolumeControlMachineNoiseCount], CultureInfo.InvariantCulture);

                // The music counter is read only when Music is supported; otherwise the field
                // keeps its previous value.
                if (_supportedEnvironmentTypes.Contains(DataLoggingEnvironmentType.Music))
                {
                    _volumeControlMusicCount = Convert.ToInt32(
                        _parameterValues[_presetParameterIdProvider.VolumeControlMusicCount], CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Applies the parent log's reporting options to the fractions. Speech may become Normal
        /// directly, or Normal may be the remainder after Quiet and NoiseOnly, also minus WindNoise
        /// when there are no parallel wind ticks. In both cases SpeechOnly ends at 0. Example:
        /// Quiet 0.2, NoiseOnly 0.05 and WindNoise 0.1 without parallel ticks give Normal 0.65.
        /// </summary>
        private void ComputeCombinedEnvironmentPercentages()
        {
            if (_parentDataLog.SupportsSpeechUsedAsNormal)
            {
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Normal] =
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.SpeechOnly];
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.SpeechOnly] = 0;
            }
            else if (_parentDataLog.SupportsNormalDerivedFromSpeechAndMachine)
            {
                if (_supportsWindNoiseParallelTicks)
                {
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Normal] =
                        1 - _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Quiet] -
                        _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseOnly];
                }
                else
                {
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Normal] =
                       1 - _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.Quiet] -
                        _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseOnly] - 
                        _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.WindNoise];
                }
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.SpeechOnly] = 0;
            }

            // Checked independently of the Normal options and after them, so a derived Normal
            // subtracts NoiseOnly before NoiseManagement is folded into it. Example: NoiseOnly
            // 0.05 and NoiseManagement 0.4 end as 0.45 and 0.
            if (_parentDataLog.SupportsSpeechInNoiseAndNoiseCombined)
            {
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseOnly] +=
                    _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseManagement];
                _usagePercentagePerEnvironmentType[DataLoggingEnvironmentType.NoiseManagement] = 0;
            }
        }

        /// <summary>
        /// Maps each ordered position to its gain parameter value and returns the position whose
        /// value is closest to paramValue. FindClosestValueIndex stops early, so this relies on the
        /// gain values rising in position order.
        /// </summary>
        private int ConvertFirmwareValueToVolumeControlPosition(int paramValue)
        {
            var orderedPositions = _volumeControlFeature.Gain.PositionMap.OrderedPositions;

            // An empty map would otherwise make FindClosestValueIndex return -1 and the indexer
            // fail, so it is rejected here with a clear message.
            if (orderedPositions.Count == 0)
                throw new InvalidOperationException("Volume control gain adjustment has no positions (sequence contains no elements)");

            var indexOfClosestParameterValue = FindClosestValueIndex(orderedPositions.SelectToReadOnlyList(p => _volumeControlFeature.GetGainParameterValueForPosition(p)), paramValue);

            return orderedPositions[indexOfClosestParameterValue];
        }

        /// <summary>
        /// Searches an ordered list and returns the index of the nearest value to targetValue.
        /// </summary>
        public static int FindClosestValueIndex(IReadOnlyList<int> orderedList, int targetValue)
        {
            // Starts at -1, so an empty list returns -1.
            var nearestIndex = -1;
            var nearestDistance = int.MaxValue;

            for (var i = 0; i < orderedList.Count; i++)
            {
                var currentItem = orderedList[i];
                var currentDistance = Math.Abs(targetValue - currentItem);

                // Using <= lets a later, larger value win a tie. Example: list 0, 4, 8, 12 and
                // target 6; indices 1 and 2 are both 2 away, so index 2 is returned.
                if (currentDistance <= nearestDistance)
                {
                    nearestIndex = i;
                    nearestDistance = currentDistance;
                }

                // Stops at the first value above the target, because in an ascending list every
                // later value is farther away. The current item has already been compared, so it
                // can still be the result.
                if (currentItem > targetValue)
                {
                    break;
                }
            }

            return nearestIndex;
        }

        /// <summary>
        /// Reads the five gain-reduction sample counters that HasValidGainReductionSampleCount
        /// checks.
        /// </summary>
        private void GetGainReductionSampleCounts()
        {
            _noiseOnlyGainReductionSampleCount =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.NoiseSampleCount],
                                CultureInfo.InvariantCulture);
            _machineNoiseGainReductionSampleCount =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.MachineNoiseSampleCount],
                                CultureInfo.InvariantCulture);
            _speechInNoiseGainReductionSampleCount =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.SpeechAndNoiseSampleCount],
                                CultureInfo.InvariantCulture);
            _quietGainReductionSampleCount = Convert.ToInt32(_parameterValues[_presetParameterIdProvider.QuietSampleCount],
                                                             CultureInfo.InvariantCulture);
            _windNoiseGainReductionSampleCount =
                Convert.ToInt32(_parameterValues[_presetParameterIdProvider.WindSampleCount],
                                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns the value unchanged, or 0 when the parent log lacks sufficient data or this
        /// preset's floored usage percent is 0. Example: usage 0.004 gives 0.4, which floors to 0,
        /// so the value is replaced by 0.
        /// </summary>
        private double GetValueBasedOnDataAmountLogged(double currentPercentage)
        {
            var newPercentage = currentPercentage;
            if (!_parentDataLog.HasSufficientData || RatioOfTimeInThisPreset == 0)
                newPercentage = 0;

            return newPercentage;
        }

        /// <summary>
        /// An environment's volume control position counts only with a counter above zero and usage
        /// above zero. NoiseManagement uses the speech-noise counter. Types outside the switch,
        /// such as Normal or BinauralNoiseReduction, are always false.
        /// </summary>
        private bool IsEnvironmentVolumeControlDataValid(DataLoggingEnvironmentType environmentType)
        {
            var hasValidCount = false;

            switch (environmentType)
            {
                case DataLoggingEnvironmentType.NoiseOnly:
                    hasValidCount = _volumeControlNoiseOnlyCount > 0;
                    break;

                case DataLoggingEnvironmentType.MachineNoise:
                    hasValidCount = _volumeControlMachineNoiseCount > 0;
                    break;

                case DataLoggingEnvironmentType.NoiseManagement:
                    hasValidCount = _volumeControlSpeechNoiseCount > 0;
                    break;

                case DataLoggingEnvironmentType.Quiet:
                    hasValidCount = _volumeControlQuietCount > 0;
                    break;

                case DataLoggingEnvironmentType.SpeechOnly:
                    hasValidCount = _volumeControlSpeechCount > 0;
                    break;

                case DataLoggingEnvironmentType.WindNoise:
                    hasValidCount = _volumeControlWindNoiseCount > 0;
                    break;

                case DataLoggingEnvironmentType.Music:
                    hasValidCount = _volumeControlMusicCount > 0;
                    break;
            }

            hasValidCount &= UsagePercentagePerEnvironmentType[environmentType] > 0;
            return hasValidCount;
        }

        /// <summary>
        /// In the two-preset telecoil case, both shares are 0 for every preset index. Otherwise the
        /// pair for PresetIndex is read as omnidirectional then directional, so preset 0 gets 0.74
        /// and 0.26.
        /// </summary>
        private void LoadSampleDirectionalityData()
        {
            if (AidHasTwoPresetsAndPresetTwoIsACoilEnvironment)
            {
                OmniDirectionalPercentage = 0.0;
                DirectionalPercentage = 0.0;
            }
            else
            {
                var percentages = _simulatedDirectionalityDataPerPreset[PresetIndex];
                OmniDirectionalPercentage = percentages[0];
                DirectionalPercentage = percentages[1];
            }
        }

        private void LoadSampleEnvironmentPercentageData()
        {
            // Only the coil preset at index 1 is skipped, and its usage fractions stay as they
            // were; preset 0 still gets its sample fractions.
            if (AidHasTwoPresetsAndPresetTwoIsACoilEnvironment && PresetIndex == 1)
                return;

            var environmentPercentages = _simulatedEnvironmentUsagePercentagePerPreset[PresetIndex];
            foreach (var environment in _supportedEnvironmentTypes)
                _usagePercentagePerEnvironmentType[environment] = environmentPercentages[environment];
            ComputeCombinedEnvironmentPercentages();
        }

        /// <summary>
        /// Counters are forced to 1 so sample gain-reduction data passes the counter check and only
        /// usage decides validity. Quiet is always loaded; in the two-preset telecoil case the
        /// other arrays are skipped for every preset.
        /// </summary>
        private void LoadSampleGainReductionArrays()
        {
            _noiseOnlyGainReductionSampleCount = 1;
            _machineNoiseGainReductionSampleCount = 1;
            _speechInNoiseGainReductionSampleCount = 1;
            _quietGainReductionSampleCount = 1;
            _windNoiseGainReductionSampleCount = 1;
            _quietGainReduction =
                _gainReductionCalculator.GetSampleGainReductionArray(DataLoggingEnvironmentType.Quiet);
            if (!AidHasTwoPresetsAndPresetTwoIsACoilEnvironment)
            {
                _noiseManagementGainReduction =
                    _gainReductionCalculator.GetSampleGainReductionArray(DataLoggingEnvironmentType.NoiseManagement);
                _noiseOnlyGainReduction =
                    _gainReductionCalculator.GetSampleGainReductionArray(DataLoggingEnvironmentType.NoiseOnly);
                _machineNoiseGainReduction =
                    _gainReductionCalculator.GetSampleGainReductionArray(DataLoggingEnvironmentType.MachineNoise);
                _windNoiseGainReduction =
                    _gainReductionCalculator.GetSampleGainReductionArray(DataLoggingEnvironmentType.WindNoise);
            }
        }

        /// <summary>
        /// Counters are forced to 1 so validity depends only on sample usage. Presets 0 to 2 get
        /// table positions and a weighted average, preset 3 gets a fixed overall position of 4 with
        /// no per-environment values, and other indices get no position here.
        /// </summary>
        private void LoadSampleVolumeControlData()
        {
            _volumeControlQuietCount = 1;
            _volumeControlSpeechCount = 1;
            _volumeControlSpeechNoiseCount = 1;
            _volumeControlNoiseOnlyCount = 1;
            _volumeControlWindNoiseCount = 1;
            _volumeControlMachineNoiseCount = 1;

            switch (PresetIndex)
            {
                case 0:
                case 1:
                case 2:
                    LoadSampleVolumeControlPositionPerEnvironmentType();
                    CalculateAverageVolumeControlPosition();
                    break;

                case 3:
                    _averageVolumeControlPosition = 4;
                    _isVolumeControlPositionValid = true;
                    break;
            }

            // For presets 0 to 2, a supported Music environment gets a counter of 1 and a fixed
            // position of 4.
            if (_supportedEnvironmentTypes.Contains(DataLoggingEnvironmentType.Music))
            {
                _volumeControlMusicCount = 1;
                switch (PresetIndex)
                {
                    case 0:
                    case 1:
                    case 2:
                        _averageVolumeControlPositionPerEnvironmentType[DataLoggingEnvironmentType.Music] = 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Copies the six table positions for this preset into the per-environment dictionary,
        /// overwriting those keys and leaving any others, such as Music, as they were.
        /// </summary>
        private void LoadSampleVolumeControlPositionPerEnvironmentType()
        {
            IDictionary<DataLoggingEnvironmentType, double> simulatedVolumeControlPositionPerEnvironmentType;
            switch (PresetIndex)
            {
                case 0:
                    simulatedVolumeControlPositionPerEnvironmentType =
                        _simulatedVolumeControlPositionPerEnvironmentTypePreset1;
                    break;
                case 1:
                    simulatedVolumeControlPositionPerEnvironmentType =
                        _simulatedVolumeControlPositionPerEnvironmentTypePreset2;
                    break;
                default:
                    simulatedVolumeControlPositionPerEnvironmentType =
                        _simulatedVolumeControlPositionPerEnvironmentTypePreset3;
                    break;
            }

            foreach (var environmentType in simulatedVolumeControlPositionPerEnvironmentType.Keys)
            {
                _averageVolumeControlPositionPerEnvironmentType[environmentType] =
                    simulatedVolumeControlPositionPerEnvironmentType[environmentType];
            }
        }
    }
}
