using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    /// <summary>
    /// Provides access to the parameter identifiers relevant to modifying the inward gain.
    /// </summary>
    public interface IInwardMicGainParameterIdentifierProvider
    {
        /// <summary>
        /// Gets the parameter identifier for the inward gain amp parameter identifier.
        /// </summary>
        ParameterIdentifier InwardMicAmpGainParameterIdentifier { get; }

        /// <summary>
        /// Gets the parameter identifier for the inward gain decimation parameter identifier.
        /// </summary>
        ParameterIdentifier InwardMicDecimationFilterGainParameterIdentifier { get; }
    }
}
