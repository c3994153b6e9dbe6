/*
 * Reverses the packing of UpdatePrivateSpeechInNoiseGainReductionLevelRule: when the private level
 * changes, the public level becomes (p-1)/2 with Mandarin adaptation on and p/2 otherwise, written
 * even if the public adjustment is disabled.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    public class UpdateSpeechInNoiseGainReductionLevelFromPrivateAdjustmentRule : IAdjustmentPositionDependencyRule<int, int>
    {
        private readonly IReadOnlyAdjustment<bool> _isMandarinAdaptationEnabled;

        public UpdateSpeechInNoiseGainReductionLevelFromPrivateAdjustmentRule(IReadOnlyAdjustment<bool> isMandarinAdaptationEnabled)
        {
            _isMandarinAdaptationEnabled = isMandarinAdaptationEnabled.ThrowIfNull(nameof(isMandarinAdaptationEnabled));
        }

        public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<int> affectedAdjustment)
        {
            // Sanity check
            var changingAdjustmentReadOnly = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var affectedAdjustmentReadOnly = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Integer division truncates toward zero: 5 with the flag gives 2, 4 without gives 2,
            // and 0 with the flag gives (0-1)/2 = 0.
            affectedAdjustmentReadOnly.SetPositionEvenIfDisabled(_isMandarinAdaptationEnabled.Position ? (changingAdjustmentReadOnly.Position - 1) / 2 : changingAdjustmentReadOnly.Position / 2);
        }
    }
}
