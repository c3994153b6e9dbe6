/*
 * Keeps the streaming microphone levels in step with the acoustic options of one or both sides.
 * Apply takes position-changed event arguments, ignores those raised during deserialization, sets
 * the broadcast and unicast adjustments to the level DetermineMicStreamingLevel computes, and
 * always sets the other adjustment to Reduced. The other side's acoustic options feature is
 * supplied after construction through a settable property.
 */
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Accessories.LEAudio.Rules
{
    public class LEAudioAidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule
    {
        private readonly IAdjustment<MicrophoneLevel> _broadcastMicReductionAdjustment;
        private readonly IAdjustment<MicrophoneLevel> _unicastMicReductionAdjustment;
        private readonly IAdjustment<MicrophoneLevel> _otherMicReductionAdjustment;
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;

        public LEAudioAidMicrophoneLevelDuringStreamingDependsOnAcousticOptionsRule(IAdjustment<MicrophoneLevel> broadcastMicReductionAdjustment, IAdjustment<MicrophoneLevel> unicastMicReductionAdjustment, IAdjustment<MicrophoneLevel> otherMicReductionAdjustment, IAcousticOptionsFeature acousticOptionsFeature)
        {
            _broadcastMicReductionAdjustment = broadcastMicReductionAdjustment;
            _unicastMicReductionAdjustment = unicastMicReductionAdjustment;
            _otherMicReductionAdjustment = otherMicReductionAdjustment;
            _acousticOptionsFeature = acousticOptionsFeature;
        }

        /// <summary>
        /// Optional; while it is null, only this side's acoustic options decide the level.
        /// </summary>
        public IAcousticOptionsFeature AcousticOptionsFeatureOtherSide { get; set; }

        public void Apply<TPosition>(PositionChangedEventArgs<TPosition> args)
        {
            // Positions are left as they are while the arguments report deserialization; args is
            // read for nothing else.
            if (args.IsDeserializing)
            {
                return;
            }
            var isAtPositionNumber = DetermineMicStreamingLevel(_acousticOptionsFeature, AcousticOptionsFeatureOtherSide);
            _broadcastMicReductionAdjustment.Position = isAtPositionNumber;
            _unicastMicReductionAdjustment.Position = isAtPositionNumber;
            _otherMicReductionAdjustment.Position = MicrophoneLevel.Reduced;
        }

        /// <summary>
        /// Off when either side's feature is present and open, Reduced otherwise: this side null
        /// and the other side open gives Off, both null gives Reduced.
        /// </summary>
        public static MicrophoneLevel DetermineMicStreamingLevel(IAcousticOptionsFeature acousticOptionsFeature, IAcousticOptionsFeature acousticOptionsFeatureOtherSide = null)
        {
            return acousticOptionsFeature == null || !acousticOptionsFeature.IsOpen()
                ? acousticOptionsFeatureOtherSide == null || !acousticOptionsFeatureOtherSide.IsOpen() ? MicrophoneLevel.Reduced : MicrophoneLevel.Off
                : MicrophoneLevel.Off;
        }
    }
}
