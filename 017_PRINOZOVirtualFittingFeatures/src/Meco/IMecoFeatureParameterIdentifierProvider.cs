using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Provides access to parameter identifiers relevant to Meco.
    /// </summary>
    public interface IMecoFeatureParameterIdentifierProvider
    {
        /// <summary>
        /// Gets the FOG shaping parameter.
        /// </summary>
        ParameterIdentifier FOGShapingParameter { get; }

        /// <summary>
        /// Gets the directionality gain limit parameter.
        /// </summary>
        ParameterIdentifier DirectionalityGainLimitParameter { get; }

        /// <summary>
        /// Gets the voice indicator OCL threshold parameter.
        /// </summary>
        ParameterIdentifier VoiceIndicatorOCLThreshold { get; }

        /// <summary>
        /// Gets the gain at threshold kneepoint1 parameter.
        /// </summary>
        ParameterIdentifier GainAtThresholdKneepoint1Parameter { get; }

        /// <summary>
        /// Gets the ocl threshold parameter.
        /// </summary>
        ParameterIdentifier OclThresholdParameter { get; }

        /// <summary>
        /// Gets the output referred ocl enable parameter.
        /// </summary>
        ParameterIdentifier OutputReferredOclEnableParameter { get; }

        /// <summary>
        /// Gets the equalizer slider channel grouping parameter.
        /// </summary>
        ParameterIdentifier EqualizerSliderChannelGroupingParameter { get; }
    }
}
