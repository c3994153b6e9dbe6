/*
 * Holds the parameter identifiers for the private inward microphone amplifier gain and decimation
 * filter gain behind an interface, so the factory can pass both to the V3 optimization sub-feature
 * as one object.
 */
namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;

    public interface IInwardMicGainParameterIdentifierProvider
    {
        ParameterIdentifier PrivateInwardMicAmpGain { get; }
        ParameterIdentifier PrivateInwardMicDecimationFilterGain { get; }
    }

    public class InwardMicGainParameterIdentifierProvider : IInwardMicGainParameterIdentifierProvider
    {
        public InwardMicGainParameterIdentifierProvider(
            ParameterIdentifier privateInwardMicAmpGain,
            ParameterIdentifier privateInwardMicDecimationFilterGain)
        {
            // Both identifiers must be non-null at construction, and the get-only properties keep
            // them fixed afterwards.
            PrivateInwardMicAmpGain = privateInwardMicAmpGain.ThrowIfNull(nameof(privateInwardMicAmpGain));
            PrivateInwardMicDecimationFilterGain = privateInwardMicDecimationFilterGain.ThrowIfNull(nameof(privateInwardMicDecimationFilterGain));
        }

        public ParameterIdentifier PrivateInwardMicAmpGain { get; }
        public ParameterIdentifier PrivateInwardMicDecimationFilterGain { get; }
    }
}
