/*
 * Builds one aggregate preset whose input level, firmware input level percentages and volume
 * control position are combined from all of the parent data log's base presets. Each preset is
 * weighted by its entry in PresetUsagePercentages. Results are computed on first read and cached
 * in nullable fields. The one exception is the per-environment dictionary, which is rebuilt on
 * every read. The time properties report 1, so the aggregate stands for all logged time. Gain
 * reduction arrays are allocated but left at zero, and no environment reports a valid gain
 * reduction sample count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public class AllPresetAverageVolumeControlPositionDataLogServicePreset : DataLogServicePresetBase, IAverageVolumeControlPositionDataLogServicePreset
    {
        #region constructors
        public AllPresetAverageVolumeControlPositionDataLogServicePreset([NotNull] IBasicDataLogService parentDataLog, [NotNull] IEnumerable<DataLoggingEnvironmentType> supportedEnvironmentTypes, int numberOfChannels, [NotNull] Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator, bool supportsWindNoiseParallelTicks, bool supportsNoiseInSpeechParameters, bool isPiccolo, [NotNull] IDataLogPresetParameterIdProvider presetParameterIdProvider, [CanBeNull] IEnumerable<Type> serializableTypesOverride = null)
            : base(DefaultPresetIndex, parentDataLog, supportedEnvironmentTypes, numberOfChannels, false, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo, presetParameterIdProvider, serializableTypesOverride)
        { }
        #endregion

        #region properties
        public override double AverageInputLevel
        {
            get
            {
                // CalculateFirmwareInputLevelPercentages adds into the shared percentage array
                // with +=. The caching here keeps that accumulation from running more than once
                // through this getter.
                if (!_averageInputLevel.HasValue)
                {
                    // Simulated data skips this step. For simulated data, the ticks come from
                    // PopulateSimulatedFirmwareInputLevelTicksData instead.
                    if (!_isDataSimulated)
                    {
                        CalculateFirmwareInputLevelPercentages();
                    }

                    _averageInputLevel = ComputeAverageInputLevelAcrossAllPresets();
                }
                return _averageInputLevel.Value;
            }
        }

        public override int AverageVolumeControlPosition
        {
            get
            {
                if (!_averageVolumeControlPosition.HasValue)
                {
                    _averageVolumeControlPosition = ComputeAverageVolumeControlPositionAcrossAllPresets();
                }
                return _averageVolumeControlPosition.Value;
            }
        }

        public IDictionary<DataLoggingEnvironmentType, double> AverageVolumeControlPositionPerEnvironmentType
        {
            // Not cached. Every read calls the base method again.
            get { return GetAverageVolumeControlPositionPerEnvironmentType(); }
        }

        public override bool IsVolumeControlPositionValid
        {
            get
            {
                if (!_isVolumeControlPositionValid.HasValue)
                {
                    _isVolumeControlPositionValid = ComputeIsVolumeControlPositionValidAcrossAllPresets();
                }
                return _isVolumeControlPositionValid.Value;
            }
        }

        protected override double FractionalTimeInThisPreset
        {
            get { return 1; }
        }

        protected override bool IsFrequencyTranslationActive
        {
            get { return false; }
        }

        protected override double RatioOfTimeInThisPreset
        {
            get { return 1; }
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns false for every environment type, because the aggregate holds no gain reduction
        /// samples of its own.
        /// </summary>
        protected override bool HasValidGainReductionSampleCount(DataLoggingEnvironmentType envType)
        {
            return false;
        }

        /// <summary>
        /// Replaces the base loading and does not call it. It allocates one zero-filled array per
        /// gain reduction kind, each sized to the channel count.
        /// </summary>
        protected override void LoadPresetData()
        {
            _noiseOnlyGainReduction = new double[_numberOfChannels];
            _noiseManagementGainReduction = new double[_numberOfChannels];
            _machineNoiseGainReduction = new double[_numberOfChannels];
            _windNoiseGainReduction = new double[_numberOfChannels];
            _quietGainReduction = new double[_numberOfChannels];
        }
        /// <summary>
        /// Adds each preset's simulated ticks for every FirmwareInputLevel onto the existing
        /// totals. Entries for every level must already exist before this runs.
        /// </summary>
        protected override void PopulateSimulatedFirmwareInputLevelTicksData()
        {
            foreach (var id in Enum.GetValues(typeof(FirmwareInputLevel)).Cast<FirmwareInputLevel>())
            {
                foreach (var preset in _parentDataLog.BasePresets)
                {
                    _firmwareInputLevelTicks[id] += _simulatedFirmwareInputLevelsPerPreset[preset.PresetIndex][id];
                }
            }
        }

        /// <summary>
        /// Returns a weighted sum and does not divide by the total usage. It therefore equals a
        /// weighted average only when the usage values add up to one. Example: 50 at 0.4 plus 60 at
        /// 0.6 gives 56.
        /// </summary>
        private double ComputeAverageInputLevelAcrossAllPresets()
        {
            var inputLevelSum = 0d;
            foreach (var preset in _parentDataLog.BasePresets)
            {
                inputLevelSum += (preset.AverageInputLevel * _parentDataLog.PresetUsagePercentages[preset.PresetIndex]);
            }
            return inputLevelSum;
        }

        protected void CalculateFirmwareInputLevelPercentages()
        {
            foreach (var preset in _parentDataLog.BasePresets)
            {
                foreach (var inputLevel in Enum.GetValues(typeof(FirmwareInputLevel)).Cast<FirmwareInputLevel>())
                {
                    _firmwareInputLevelPercentageArray[inputLevel] += (preset.UsagePercentagePerFirmwareInputLevel[inputLevel] * _parentDataLog.PresetUsagePercentages[preset.PresetIndex]);
                }
            }
        }

        /// <summary>
        /// Weights each valid preset's position by its usage. Example: positions 2 and 6 with
        /// usages 0.25 and 0.75 give 5 / 1 = 5.0. That weighted value is then mapped to a position
        /// using the volume control feature's Gain. Invalid presets add nothing to either sum.
        /// </summary>
        private int ComputeAverageVolumeControlPositionAcrossAllPresets()
        {
            var averageVolumeControlPosition = 0;

            var gainNumeratorSum = 0d;
            var gainDenominatorSum = 0d;
            foreach (var preset in _parentDataLog.BasePresets)
            {
                if (preset.IsVolumeControlPositionValid)
                {
                    gainNumeratorSum += (preset.AverageVolumeControlPosition * _parentDataLog.PresetUsagePercentages[preset.PresetIndex]);
                    gainDenominatorSum += _parentDataLog.PresetUsagePercentages[preset.PresetIndex];
                }
            }

            // Reading IsVolumeControlPositionValid may compute and cache validity at this point.
            // The zero check prevents division by zero when every valid preset has zero usage.
            if (IsVolumeControlPositionValid && gainDenominatorSum != 0d)
            {
                var gainWeightedAverage = gainNumeratorSum / gainDenominatorSum;

                averageVolumeControlPosition = FindNearestVolumeControlGainPositionForWeightedAverage(_volumeControlFeature.Gain, gainWeightedAverage);
            }
            else
            {
                // -1 marks the result as having no usable position.
                averageVolumeControlPosition = -1;
            }

            return averageVolumeControlPosition;
        }

        private bool ComputeIsVolumeControlPositionValidAcrossAllPresets()
        {
            // Requires at least one valid preset and a positive total usage. The total includes
            // invalid presets as well.
            return _parentDataLog.BasePresets.Any(preset => preset.IsVolumeControlPositionValid) && _parentDataLog.BasePresets.Sum(preset => _parentDataLog.PresetUsagePercentages[preset.PresetIndex]) > 0;
        }
        #endregion

        #region data members
        private const int DefaultPresetIndex = 0;

        [NeedsDependency] private readonly IVolumeControlFeature _volumeControlFeature;

        private double? _averageInputLevel;
        private int? _averageVolumeControlPosition;
        private bool? _isVolumeControlPositionValid;
        #endregion
    }
}
