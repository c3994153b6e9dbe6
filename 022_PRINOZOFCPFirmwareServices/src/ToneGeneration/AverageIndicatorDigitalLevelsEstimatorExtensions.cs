/*
 * Lets callers ask an IAverageIndicatorDigitalLevelsEstimator for averaged digital values by voice
 * phrase name instead of by context. The phrase name is turned into its logical parameter context
 * through the firmware metadata. The estimator's context-based overload then does the averaging.
 */
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.ToneGeneration
{
    public static class AverageIndicatorDigitalLevelsEstimatorExtensions
    {
        public static Task<DigitalInstrumentValues> GetAverageDigitalValuesOfSimilarEnabledIndicatorsAsync(
            this IAverageIndicatorDigitalLevelsEstimator indicatorLevelAverage,
            VoicePhraseMasterName voicePhraseMasterName,
            PRINOZO.Common.Parameters.LogicalModel.Entity.ILogicalFirmwareMetadata logicalFirmwareMetadata,
            bool excludeProgramChangedIndicatorsFromAverage = true)
        {
            // Only the estimator and the phrase name go through ThrowIfNull here; the metadata is
            // passed on to the context lookup without a check.
            indicatorLevelAverage.ThrowIfNull(nameof(indicatorLevelAverage));
            voicePhraseMasterName.ThrowIfNull(nameof(voicePhraseMasterName));

            return indicatorLevelAverage.GetAverageDigitalValuesOfSimilarEnabledIndicatorsAsync(
                voicePhraseMasterName.GetIndicatorContex(logicalFirmwareMetadata),
                excludeProgramChangedIndicatorsFromAverage);
        }
    }
}
