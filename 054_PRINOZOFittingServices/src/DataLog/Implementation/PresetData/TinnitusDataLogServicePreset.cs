using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    /// <summary>
    /// this is a data object to store a set of information that is presented to
    /// graph within the data log page for a specific preset passed in the constructor
    /// </summary>
    public class TinnitusDataLogServicePreset :
        AverageVolumeControlPositionDataLogServicePreset,
        ITinnitusDataLogServicePreset
    {
        #region TinnitusData private bits

        /// <summary>
        /// These constants are used only when there is no device data. Ten points is enough to pass
        /// the point-count check.
        /// </summary>
        internal const int SimulatedTinnitusLevelDataPointCount = 10;
        internal const int SimulatedAverageTinnitusStimulusLevel = 4;
        /// <summary>
        /// This constant is not referenced in this class. It is internal, so other code in the
        /// assembly can reach it.
        /// </summary>
        internal const int InvalidTinnitusStimulusLevel = -1;

        /// <summary>
        /// Table index that corresponds to 0 dB. It is subtracted so the average becomes relative,
        /// e.g. an index of 43 becomes 3.
        /// </summary>
        private const int ZeroDbPositionForTinnitusVolumeControlTable = 40;

        private readonly ParameterIdentifier _tinnitusLevelDataPointCountParamId;
        private readonly ParameterIdentifier _averageTinnitusLevelParamId;

        /// <summary>
        /// This field is filled by the component framework, not by the constructor. It is read when
        /// checking data sufficiency.
        /// </summary>
        [NeedsDependency]
        private readonly ITinnitusFeature _tinnitusFeature;

        /// <summary>
        /// Both values stay 0 until device or sample data is loaded, so the point-count check fails
        /// before loading.
        /// </summary>
        private double _averageTinnitusStimulusLevel;
        private double _tinnitusLevelDataPointCount;

        #endregion

        public TinnitusDataLogServicePreset(
            int presetIndex,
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
            IEnumerable<Type> serializableTypesOverride = null)
            :
                base(
                    presetIndex,
                    parentDataLog,
                    supportedEnvironmentTypes,
                    supportsHighFrequencyDirectionality,
                    numberOfChannels,
                    isHidden,
                    getGainReductionCalculator,
                    supportsWindNoiseParallelTicks,
                    supportsNoiseInSpeechParameters,
                    isPiccolo,
                    presetParameterIdProvider,
                    serializableTypesOverride)
        {
            // These identifiers are taken once at construction. The provider must already be set
            // by the base constructor.
            _tinnitusLevelDataPointCountParamId = _presetParameterIdProvider.TinnitusLevelDataPointCount;
            _averageTinnitusLevelParamId = _presetParameterIdProvider.AverageTinnitusLevel;
        }

        #region overridden methods

        /// <inheritdoc />
        protected override IReadOnlyCollection<ParameterIdentifier> GetParameterIdentifiers()
        {
            // The tinnitus parameters go first so they are read along with all the base preset
            // parameters.
            var parameters = new List<ParameterIdentifier>
            {
                _tinnitusLevelDataPointCountParamId,
                _averageTinnitusLevelParamId
            };
            parameters.AddRange(base.GetParameterIdentifiers());

            return parameters;
        }

        /// <inheritdoc />
        protected override void LoadPresetData()
        {
            base.LoadPresetData();

            // This must run after the base load, because it reads the parameter values that the
            // base load fills in.
            CalculateTinnitusStimulusData();
        }

        /// <inheritdoc />
        protected override void LoadSampleData()
        {
            base.LoadSampleData();

            _averageTinnitusStimulusLevel = SimulatedAverageTinnitusStimulusLevel;
            // The sample average of 4 is already relative to 0 dB and skips translation.
            _tinnitusLevelDataPointCount = SimulatedTinnitusLevelDataPointCount;
        }

        #endregion
        #region TinnitusData calculations

        /// <summary>
        /// Read HasEnoughTinnitusDataPoints first, because this getter throws when that check is
        /// false.
        /// </summary>
        public virtual double AverageTinnitusStimulusLevel
        {
            get
            {
                if (!HasEnoughTinnitusDataPoints)
                {
                    throw new InvalidOperationException(
                        @"There is not enough tinnitus stimulus data to present an average.");
                }

                return _averageTinnitusStimulusLevel;
            }
        }

        public bool HasEnoughTinnitusDataPoints
        {
            get
            {
                // The lookup by preset index assumes the tinnitus feature has a preset for every
                // data-log preset index.
                var tinnitusIsActive = _tinnitusFeature.FeaturePresets[PresetIndex].IsStimulusEnabled();
                var percentagesCalculatedFromDatum = _parentDataLog.PresetUsagePercentages.Count > 0;
                // Usage is floored to a whole percent, so a preset used less than 1% counts as
                // unused, e.g. 0.009 gives 0.
                var usagePercentageOfThisPreset = percentagesCalculatedFromDatum
                        ? Math.Floor(_parentDataLog.PresetUsagePercentages[PresetIndex] * 100)
                        : 0;
                // The parent log must have sufficient data and this preset must have at least 1%
                // usage.
                var hasSufficientData = _parentDataLog.HasSufficientData
                               && usagePercentageOfThisPreset > 0;
                // A point count of zero, whether the parameter is missing or has not been logged
                // yet, blocks the average.
                var parameterIsMapped = _tinnitusLevelDataPointCount > 0;

                return
                    tinnitusIsActive
                    && hasSufficientData
                    && parameterIsMapped;
            }
        }

        // because of a silicon defect, tinnitus volume control adjustments are translated
        // from a stored parameter value to a value that can be used relative to a reference point.
        // SI and XI (OKI silicon) need to have the adjustment translated back to a value
        // that the execution device can work with. Margay+ (TI silicon) doesn't.

        private static double TranslateTinnitusStimulusLevelParameterValue(double paramValue)
        {
            // extract tinnitus volume control adjustment from macro
            var fixedPoint = (uint)paramValue & 0x00ffffff;
            // convert fixed point conversion back to a float and round to whole number
            return ((fixedPoint >> 16) + 1) >> 1;
        }

        /// <summary>
        /// If the count parameter is missing, both stored values stay unchanged, so the point count
        /// remains 0 unless set earlier.
        /// </summary>
        private void CalculateTinnitusStimulusData()
        {
            if(!_parameterValues.ContainsKey(_tinnitusLevelDataPointCountParamId))
            {
                return;
            }

            _tinnitusLevelDataPointCount = (int)_parameterValues[_tinnitusLevelDataPointCountParamId];

            // Once the count exists, the average parameter is assumed to exist too. Indexing a
            // missing key throws.
            var avgLevel = (int)_parameterValues[_averageTinnitusLevelParamId];
            int translatedLevel;

            // NII and Piccolo return a tinnitus stimulus level that is already translated from the
            // fixed point format.
            if(_isPiccolo)
            {
                translatedLevel = avgLevel;
            }
            else
            {
                translatedLevel = (int)TranslateTinnitusStimulusLevelParameterValue(avgLevel);
            }

            // The result can be negative when the index is below 40.
            _averageTinnitusStimulusLevel = translatedLevel - ZeroDbPositionForTinnitusVolumeControlTable;
        }
        #endregion
    }
}
