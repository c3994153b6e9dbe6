using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    /// <summary>
    /// Provides parameter identifiers for modeling parameters associated with Measured RealEar
    /// </summary>
    public interface IRealEarModelingParameterIdentifierProvider
    {
        /// <summary>
        /// Gets the identifier for the real ear unaided gain (in dB) parameter.
        /// </summary>
        ParameterIdentifier RealEarUnaidedGainParameterIdentifier { get; }

        /// <summary>
        /// Gets the identifier for the real ear to coupler difference/insert (in dB) parameter.
        /// </summary>
        ParameterIdentifier RealEarToCouplerDifferenceParameterIdentifier { get; }

        /// <summary>
        /// Gets the identifier for the vent out (in dB) parameter.
        /// </summary>
        ParameterIdentifier VentOutCorrectionParameterIdentifier { get; }

        /// <summary>
        /// Gets the identifier for the vent in (in dB) parameter.
        /// </summary>
        ParameterIdentifier VentInCorrectionParameterIdentifier { get; }

        /// <summary>
        /// Gets the identifier for the residual cavity correction (in dB) parameter.
        /// </summary>
        ParameterIdentifier ResidualCavityCorrectionParameterIdentifier { get; }
    }
}
