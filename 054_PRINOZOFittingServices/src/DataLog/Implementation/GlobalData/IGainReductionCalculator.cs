/*
 * Declares gain-reduction operations that return read-only lists of doubles. They map a firmware
 * parameter onto a given channel count, apply high-frequency compression rules to percentages for
 * an environment type, and build a sample array per environment.
 */
using System.Collections.Generic;

namespace PRINOZO.Fitting.Services.DataLog.Implementation.PresetData
{
    public interface IGainReductionCalculator
    {
        IReadOnlyList<double> MapToTierCorrectChannels(Common.ComponentFramework.Data.ParameterIdentifier firmwareParameter, int newChannelCount);
        IReadOnlyList<double> GetGainAdaptationArrayWithHighFrequencyCompressionRulesApplied(double[] currentPercentages, DataLoggingEnvironmentType envType, Common.ComponentFramework.Data.ParameterIdentifier firmwareParameter);
        IReadOnlyList<double> GetSampleGainReductionArray(DataLoggingEnvironmentType envType);
    }
}
