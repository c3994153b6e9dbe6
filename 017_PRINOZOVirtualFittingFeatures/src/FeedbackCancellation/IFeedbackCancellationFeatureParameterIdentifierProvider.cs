/*
 * Supplies the parameter identifiers for the Fbc initialization attempted and complete flags. It
 * also covers six max stable gain variants: omni, directional and high-frequency directional, each
 * on and off.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
    public interface IFeedbackCancellationFeatureParameterIdentifierProvider
    {
        ParameterIdentifier FbcInitializationAttempted { get; }

        ParameterIdentifier FbcInitializationComplete { get; }

        ParameterIdentifier FbcMaxStableGainOmniOn { get; }

        ParameterIdentifier FbcMaxStableGainOmniOff { get; }

        ParameterIdentifier FbcMaxStableGainDirectionalOn { get; }

        ParameterIdentifier FbcMaxStableGainDirectionalOff { get; }

        ParameterIdentifier FbcMaxStableGainHighFrequencyDirectionalOn { get; }

        ParameterIdentifier FbcMaxStableGainHighFrequencyDirectionalOff { get; }
    }
}
