/*
 * Supplies parameter identifiers for environmental detection: minimum and maximum gain reduction
 * levels for machine noise, and for wind noise in directional and omni form. It also supplies an
 * optional DtmfMinimumWolaMagnitude that may be null, and a read-only list of all environmental
 * detection parameters.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.AEC
{
    public interface IEnvironmentalDetectionParameterIdentifierProvider
    {
        ParameterIdentifier MaximumMachineNoiseGainReductionLevel { get; }
        ParameterIdentifier MaximumWindNoiseDirectionalGainReductionLevel { get; }
        ParameterIdentifier MaximumWindNoiseOmniGainReductionLevel { get; }
        ParameterIdentifier MinimumMachineNoiseGainReductionLevel { get; }
        ParameterIdentifier MinimumWindNoiseDirectionalGainReductionLevel { get; }
        ParameterIdentifier MinimumWindNoiseOmniGainReductionLevel { get; }
        ParameterIdentifier? DtmfMinimumWolaMagnitude { get; }

        IReadOnlyList<ParameterIdentifier> EnvironmentalDetectionParameters { get; }
    }
}
