using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    ///<summary>
    /// This class limits the adjustment to the level of the other side.
    ///</summary>
    ///<seealso cref="IAdjustmentPositionDependencyRule{TPositionType, TAffectedPositionType}"/>
    public class SpeechInNoiseGainReductionDependsOnOtherBinauralSpeechInNoiseGainReductionRule : IAdjustmentPositionDependencyRule<bool, int>
    {
        /// <summary>
        /// Read only; this rule never writes the other ear's level, it only follows it.
        /// </summary>
        private readonly IReadOnlyAdjustment<int> _otherSideSpeechInNoiseGainReduction;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpeechInNoiseGainReductionDependsOnOtherBinauralSpeechInNoiseGainReductionRule"/> class.
        /// </summary>
        ///<param name="otherSideSpeechInNoiseGainReduction">The other side of speechInNoise adjustment.</param>
        public SpeechInNoiseGainReductionDependsOnOtherBinauralSpeechInNoiseGainReductionRule(IReadOnlyAdjustment<int> otherSideSpeechInNoiseGainReduction)
        {
            _otherSideSpeechInNoiseGainReduction = otherSideSpeechInNoiseGainReduction.ThrowIfNull(nameof(otherSideSpeechInNoiseGainReduction));
        }

        /// <summary>
        /// <see cref="IAdjustmentPositionDependencyRule{Boolean, Int32}"/>
        /// </summary>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Sanity checks
            var affectedAdjustmentService = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            var changingAdjustmentService = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

            // Only do when changing adjustment is enabled
            if (!changingAdjustmentService.Position)
            {
                // When the binaural link is off, each side keeps its own level.
                return;
            }

            // Take the other side's level when this side is off
            if (affectedAdjustmentService.Position == 0 &&
                _otherSideSpeechInNoiseGainReduction.Position != 0)
            {
                // A side at zero adopts the other side's nonzero level, e.g. this 0 and other 2
                // gives 2.
                affectedAdjustmentService.Position = _otherSideSpeechInNoiseGainReduction.Position;
                return;
            }

            // Caps this side at the other side's level, e.g. this 4 and other 2 gives 2; a zero on
            // the other side never pulls this side down, and a lower level here is kept.
            if (affectedAdjustmentService.Position > _otherSideSpeechInNoiseGainReduction.Position && _otherSideSpeechInNoiseGainReduction.Position != 0)
            {
                affectedAdjustmentService.Position = _otherSideSpeechInNoiseGainReduction.Position;
            }
        }
    }
}
