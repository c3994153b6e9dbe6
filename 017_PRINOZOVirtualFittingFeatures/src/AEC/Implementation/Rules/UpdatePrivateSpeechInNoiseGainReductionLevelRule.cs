/*
 * Derives a private gain-reduction level that packs the public level and the Mandarin flag into
 * one number: 2n+1 when the flag is on, 2n when off, so the flag sits in the lowest bit. It is not
 * an attached dependency rule, so the caller must invoke Apply after either source changes.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
    public class UpdatePrivateSpeechInNoiseGainReductionLevelRule
    {
        private readonly IReadOnlyAdjustment<bool> _isMandarinAdaptationEnabled;
        private readonly IAdjustment<int> _speechInNoiseGainReductionLevel;
        private readonly IAdjustment<int> _privateSpeechInNoiseGainReductionLevel;

        public UpdatePrivateSpeechInNoiseGainReductionLevelRule(IReadOnlyAdjustment<bool> isMandarinAdaptationEnabled,
            IAdjustment<int> speechInNoiseGainReductionLevel,
            IAdjustment<int> privateSpeechInNoiseGainReductionLevel)
        {
            _isMandarinAdaptationEnabled = isMandarinAdaptationEnabled.ThrowIfNull(nameof(isMandarinAdaptationEnabled));
            _speechInNoiseGainReductionLevel = speechInNoiseGainReductionLevel.ThrowIfNull(nameof(speechInNoiseGainReductionLevel));
            _privateSpeechInNoiseGainReductionLevel = privateSpeechInNoiseGainReductionLevel.ThrowIfNull(nameof(privateSpeechInNoiseGainReductionLevel));
        }

        public void Apply()
        {
            // Example: public level 2 gives 5 with Mandarin adaptation and 4 without;
            // UpdateSpeechInNoiseGainReductionLevelFromPrivateAdjustmentRule reverses this.
            _privateSpeechInNoiseGainReductionLevel.Position =
                _isMandarinAdaptationEnabled.Position ? _speechInNoiseGainReductionLevel.Position * 2 + 1 : _speechInNoiseGainReductionLevel.Position * 2;
        }
    }
}
