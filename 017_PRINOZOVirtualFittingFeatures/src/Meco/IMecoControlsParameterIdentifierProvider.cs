using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    /// <summary>
    /// Provides access to parameter identifiers relevant to Meco.
    /// </summary>
    public interface IMecoControlsParameterIdentifierProvider
    {
        /// <summary>
        /// Gets the gain at threshold kneepoint1 parameter.
        /// </summary>
        ParameterIdentifier GainAtThresholdKneepoint1Parameter { get; }

        /// <summary>
        /// Gets the gain at threshold kneepoint2 parameter.
        /// </summary>
        ParameterIdentifier GainAtThresholdKneepoint2Parameter { get; }

        /// <summary>
        /// Gets the gain at threshold kneepoint3 parameter.
        /// </summary>
        ParameterIdentifier GainAtThresholdKneepoint3Parameter { get; }

        /// <summary>
        /// Gets the threshold gain for kneepoint1 parameter.
        /// </summary>
        ParameterIdentifier ThresholdKneepoint1Parameter { get; }

        /// <summary>
        /// Gets the threshold gain for kneepoint2 parameter.
        /// </summary>
        ParameterIdentifier ThresholdKneepoint2Parameter { get; }

        /// <summary>
        /// Gets the threshold gain for kneepoint3 parameter.
        /// </summary>
        ParameterIdentifier ThresholdKneepoint3Parameter { get; }

        /// <summary>
        /// Gets the compression ratio3 parameter.
        /// </summary>
        ParameterIdentifier CompressionRatio3Parameter { get; }

        /// <summary>
        /// Gets the maximum output parameter.
        /// </summary>
        ParameterIdentifier MaxOutputParameter { get; }

        /// <summary>
        /// Gets the expansion ratio parameter.
        /// </summary>
        ParameterIdentifier ExpansionRatioParameter { get; }

        /// <summary>
        /// Gets the overlapping compression range and knee point (OCRL#) parameter.
        /// </summary>
        ParameterIdentifier OroclParameter { get; }

        /// <summary>
        /// Gets the equalizer slider gain parameter.
        /// </summary>
        ParameterIdentifier EqualizerSliderGainParameter { get; }

        /// <summary>
        /// Gets the maximum applied volume parameter.
        /// </summary>
        ParameterIdentifier MaximumAppliedVolume { get; }

        /// <summary>
        /// Gets the fast compressor gain at threshold for kneepoint1.
        /// </summary>
        ParameterIdentifier FastCompressorGainAtThresholdKneePoint1Parameter { get; }

        /// <summary>
        /// Gets the fast compressor gain at threshold for kneepoint2.
        /// </summary>
        ParameterIdentifier FastCompressorGainAtThresholdKneePoint2Parameter { get; }

        /// <summary>
        /// Gets the virtual fast compressor gain at threshold for kneepoint1.
        /// </summary>
        ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint1Parameter { get; }

        /// <summary>
        /// Gets the virtual fast compressor gain at threshold for kneepoint2.
        /// </summary>
        ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint2Parameter { get; }

        /// <summary>
        /// Gets the virtual fast compressor gain for virtual fast compressor channel mask.
        /// </summary>
        ParameterIdentifier VirtualFastCompressorChannelMaskValueParameter { get; }

        /// <summary>
        /// Gets the virtual fast compressor gain for parameter fast compressor channel mask enabled ( 0 or 1 ).
        /// </summary>
        ParameterIdentifier IsFastCompressorChannelMaskEnabledParameter { get; }
    }
}
