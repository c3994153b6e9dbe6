/*
 * Gives the Mnr and Smnr Ahl threshold offset and slope parameter identifiers, a flag for whether
 * threshold parameters exist, and settable values: the offset as a double and the slope as an int.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    public interface IAdvancedEnvironmentClassificationPresetParameterProvider
    {
        ParameterIdentifier MnrAhlThresholdOffset { get; }
        ParameterIdentifier MnrAhlThresholdSlope { get; }
        ParameterIdentifier SmnrAhlThresholdOffset { get; }
        ParameterIdentifier SmnrAhlThresholdSlope { get; }

        bool HasAhlThresholdParameters { get; }
        double AhlThresholdOffsetParameterValue { get; set; }
        int AhlThresholdSlopeParameterValue { get; set; }

    }
}
