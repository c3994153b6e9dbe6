/*
 * Computes the usage-weighted tinnitus stimulus level across all presets, for the aggregate preset
 * that already averages volume control position through its base class. It reads the parent data
 * log's base presets, each cast to ITinnitusDataLogServicePreset, along with their usage
 * percentages and the tinnitus feature's per-preset stimulus flag. Both public properties compute
 * their value on first read and cache it in a nullable field. Nothing in this class clears these
 * fields, so later preset changes are not reflected.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using Math = System.Math;
using JetBrains.Annotations;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public class AllPresetAverageTinnitusDataLogServicePreset : AllPresetAverageVolumeControlPositionDataLogServicePreset, ITinnitusDataLogServicePreset
    {
        #region properties
        /// <summary>
        /// Throws unless at least one preset has enough data. The stimulus flag is not part of that
        /// check, so this can still return -1 when no qualifying preset has stimulus enabled.
        /// </summary>
        public double AverageTinnitusStimulusLevel
        {
            get
            {
                if (!HasEnoughTinnitusDataPoints)
                {
                    throw new System.InvalidOperationException("There is not enough tinnitus stimulus data across all presets to present an average.");
                }

                // The cache check follows the guard, so a value seeded by LoadSampleData is still
                // hidden while HasEnoughTinnitusDataPoints is false.
                if (!_averageTinnitusStimulusLevel.HasValue)
                {
                    _averageTinnitusStimulusLevel = CalculateAverageTinnitusStimulusDataForAllPresets();
                }

                return _averageTinnitusStimulusLevel.Value;
            }
        }

        public bool HasEnoughTinnitusDataPoints
        {
            get
            {
                if (!_hasEnoughTinnitusDataPoints.HasValue)
                {
                    _hasEnoughTinnitusDataPoints = CalculateHasEnoughTinnitusDataPointsAcrossAllPresets();
                }

                return _hasEnoughTinnitusDataPoints.Value;
            }
        }
        #endregion

        #region constructors
        public AllPresetAverageTinnitusDataLogServicePreset([NotNull] IBasicDataLogService parentDataLog, [NotNull] IEnumerable<DataLoggingEnvironmentType> supportedEnvironmentTypes, int numberOfChannels, [NotNull] Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator, bool supportsWindNoiseParallelTicks, bool supportsNoiseInSpeechParameters, bool isPiccolo, [NotNull] IDataLogPresetParameterIdProvider presetParameterIdProvider, [CanBeNull] IEnumerable<Type> serializableTypesOverride = null)
            : base(parentDataLog, supportedEnvironmentTypes, numberOfChannels, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo, presetParameterIdProvider, serializableTypesOverride)
        { }
        #endregion

        #region methods
        protected override void LoadPresetData()
        {
            base.LoadPresetData();
        }

        protected override void LoadSampleData()
        {
            base.LoadSampleData();
            // Seeds the cache so the average getter returns 4 without calling
            // CalculateAverageTinnitusStimulusDataForAllPresets.
            _averageTinnitusStimulusLevel = 4;
        }

        /// <summary>
        /// Counts only presets that have enough data and have stimulus enabled in the feature. Each
        /// counted preset's average is weighted by its usage, then rounded. Example: averages 3 and
        /// 6 with usages 0.6 and 0.4 give 4.2 / 1.0, which rounds to 4. A result of 4.5 rounds away
        /// from zero to 5.
        /// </summary>
        private double CalculateAverageTinnitusStimulusDataForAllPresets()
        {
            var stimulusNumeratorSum = 0d;
            var stimulusDenominatorSum = 0d;
            foreach (var preset in _parentDataLog.BasePresets)
            {
                // Throws InvalidCastException if any base preset does not implement the tinnitus
                // interface.
                var tinnitusPreset = (ITinnitusDataLogServicePreset)preset;
                if (tinnitusPreset.HasEnoughTinnitusDataPoints && _tinnitusFeature.FeaturePresets[preset.PresetIndex].IsStimulusEnabled())
                {
                    stimulusNumeratorSum += tinnitusPreset.AverageTinnitusStimulusLevel * _parentDataLog.PresetUsagePercentages[preset.PresetIndex];
                    stimulusDenominatorSum += _parentDataLog.PresetUsagePercentages[preset.PresetIndex];
                }
            }

            // Returns -1 when no preset qualifies or every qualifying usage is zero. This avoids
            // dividing by zero.
            return stimulusDenominatorSum == 0 ? -1 : (int)Math.Round(stimulusNumeratorSum / stimulusDenominatorSum, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Is true when any single preset reports enough data. It is false for an empty preset
        /// list.
        /// </summary>
        private bool CalculateHasEnoughTinnitusDataPointsAcrossAllPresets()
        {
            var enoughTinnitusDataPointsExist = false;
            foreach (var preset in _parentDataLog.BasePresets)
            {
                var tinnitusPreset = (ITinnitusDataLogServicePreset)preset;
                enoughTinnitusDataPointsExist = enoughTinnitusDataPointsExist || tinnitusPreset.HasEnoughTinnitusDataPoints;
            }

            return enoughTinnitusDataPointsExist;
        }
        #endregion

        #region data members
        [NeedsDependency] private readonly ITinnitusFeature _tinnitusFeature;

        private double? _averageTinnitusStimulusLevel;
        private bool? _hasEnoughTinnitusDataPoints;
        #endregion
    }
}
