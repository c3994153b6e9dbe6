/*
 * Holds the identifiers of the inward mic amplifier gain and decimation filter gain parameters,
 * fixed at construction and exposed read-only.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    public class InwardMicGainParameterIdentifierProvider : IInwardMicGainParameterIdentifierProvider
    {
        public ParameterIdentifier InwardMicAmpGainParameterIdentifier { get; }

        public ParameterIdentifier InwardMicDecimationFilterGainParameterIdentifier { get; }

        /// <summary>
        /// Both arguments are stored as given, with no null check.
        /// </summary>
        public InwardMicGainParameterIdentifierProvider(ParameterIdentifier inwardMicAmpGainIdentifier,
                                                        ParameterIdentifier inwardMicDecimationFilterGainIdentifier)
        {
            InwardMicAmpGainParameterIdentifier = inwardMicAmpGainIdentifier;

            InwardMicDecimationFilterGainParameterIdentifier = inwardMicDecimationFilterGainIdentifier;
        }
    }
}
