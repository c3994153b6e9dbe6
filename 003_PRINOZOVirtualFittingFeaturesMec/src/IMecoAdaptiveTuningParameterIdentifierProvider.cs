/*
 * Declares per-firmware lookups that turn an adaptive tuning environment name into parameter
 * identifiers: gain offsets at three threshold kneepoints, the compression ratio and two
 * update-enable switches.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// The names of the adaptive tuning parameters of an adaptive environment on one firmware.
    /// </summary>
    public interface IMecoAdaptiveTuningParameterIdentifierProvider
    {
        /// <summary>
        /// Unlike the getters, it takes no environment, so its answer holds for every environment
        /// of the firmware.
        /// </summary>
        bool IsNonGainOffsetParametersSupported { get; }

        ParameterIdentifier GetOffsetGainAtThresholdKneepoint1Parameter(string adaptiveTuningEnvironment);

        ParameterIdentifier GetOffsetGainAtThresholdKneepoint2Parameter(string adaptiveTuningEnvironment);

        ParameterIdentifier GetOffsetGainAtThresholdKneepoint3Parameter(string adaptiveTuningEnvironment);

        ParameterIdentifier GetAdaptiveTuningCompressionRatioParameter(string adaptiveTuningEnvironment);

        ParameterIdentifier GetCompressionRatio3UpdateEnableParameter(string adaptiveTuningEnvironment);

        ParameterIdentifier GetGainAtThresholdKneepointsUpdateEnableParameter(string adaptiveTuningEnvironment);
    }
}
