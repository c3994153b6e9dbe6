/*
 * Supplies the same set of identifiers as the per-preset provider, but for streaming. There is no
 * preset index and no family flag, so the properties hold no state and give the same result on
 * every read. Almost every property uses the single "StreamingGeneral" context. The virtual '#'
 * identifiers and the "Manufacturer" channel-mask flag match the preset provider's Piccolo branch
 * exactly. Some long names differ from that branch, so the two providers cannot be swapped by
 * changing only the context.
 */
using PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Meco
{
    public class StreamingMecoParameterIdentifierProvider : IMecoControlsParameterIdentifierProvider
    {
        /// <summary>The meco streaming context</summary>
        private const string StreamingContext = "StreamingGeneral";

        public ParameterIdentifier GainAtThresholdKneepoint1Parameter
        {
            // Uses the same long name as the preset provider's Piccolo branch; only the context
            // differs.
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorGainAtThresholdKneePoint1");
        }

        public ParameterIdentifier GainAtThresholdKneepoint2Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorGainAtThresholdKneePoint2");
        }

        public ParameterIdentifier GainAtThresholdKneepoint3Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorGainAtThresholdKneePoint3");
        }

        public ParameterIdentifier FastCompressorGainAtThresholdKneePoint1Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "FastCompressorGainAtThresholdKneePoint1");
        }

        public ParameterIdentifier FastCompressorGainAtThresholdKneePoint2Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "FastCompressorGainAtThresholdKneePoint2");
        }

        public ParameterIdentifier ThresholdKneepoint1Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorThresholdKneePoint1");
        }

        public ParameterIdentifier ThresholdKneepoint2Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorThresholdKneePoint2");
        }

        public ParameterIdentifier ThresholdKneepoint3Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorThresholdKneePoint3");
        }

        public ParameterIdentifier CompressionRatio3Parameter
        {
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorCompressionRatio3");
        }

        public ParameterIdentifier MaxOutputParameter
        {
            // The name here is "StreamingOclThreshold", not the preset provider's "OclThreshold".
            get => new ParameterIdentifier(StreamingContext, "StreamingOclThreshold");
        }

        public ParameterIdentifier ExpansionRatioParameter
        {
            // The name here is "SlowCompressorExpansionRatio", whereas the preset provider uses
            // "ExpanderExpansionRatio".
            get => new ParameterIdentifier(StreamingContext, "SlowCompressorExpansionRatio");
        }

        public ParameterIdentifier OroclParameter
        {
            // Both this property and EqualizerSliderGainParameter return an identifier built from
            // string.Empty rather than a named streaming parameter.
            get => new ParameterIdentifier(string.Empty);
        }

        public ParameterIdentifier EqualizerSliderGainParameter
        {
            get => new ParameterIdentifier(string.Empty);
        }

        public ParameterIdentifier MaximumAppliedVolume
        {
            // The name here is "StreamingMaximumAppliedVolume", not the preset provider's
            // "MaximumAppliedVolume".
            get => new ParameterIdentifier(StreamingContext, "StreamingMaximumAppliedVolume");
        }

        public ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint1Parameter
        {
            // These are the same '#'-prefixed strings the preset provider casts, so either
            // provider yields the same virtual identifiers.
            get => (ParameterIdentifier)"#FastCompressorGainAtThresholdKneePoint1";
        }

        public ParameterIdentifier VirtualFastCompressorGainAtThresholdKneePoint2Parameter
        {
            get => (ParameterIdentifier)"#FastCompressorGainAtThresholdKneePoint2";
        }

        public ParameterIdentifier VirtualFastCompressorChannelMaskValueParameter
        {
            get => (ParameterIdentifier)"#ChannelMaskValue";
        }

        public ParameterIdentifier IsFastCompressorChannelMaskEnabledParameter
        {
            // Unlike the preset provider, this is returned unconditionally, under the shared
            // "Manufacturer" context rather than StreamingContext.
            get => new ParameterIdentifier("Manufacturer", "IsFastCompressorChannelMaskEnabled");
        }
    }
}
