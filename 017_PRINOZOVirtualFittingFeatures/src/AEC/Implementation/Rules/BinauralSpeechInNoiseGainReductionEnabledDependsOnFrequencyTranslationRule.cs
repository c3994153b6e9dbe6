/*
 * Reacts to the frequency translation switch: turning it on forces binaural speech-in-noise gain
 * reduction off, and turning it off changes nothing.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules
{
	public class BinauralSpeechInNoiseGainReductionEnabledDependsOnFrequencyTranslationRule : IAdjustmentPositionDependencyRule<bool, bool>
	{
		private readonly IReadOnlyAdjustment<int> _speechInNoiseGainReductionLevel;
		private readonly IAdjustment<NoiseReductionMode> _noiseReductionMode;

		public BinauralSpeechInNoiseGainReductionEnabledDependsOnFrequencyTranslationRule(IReadOnlyAdjustment<int> speechInNoiseGainReductionLevel, IAdjustment<NoiseReductionMode> noiseReductionMode)
		{
			_speechInNoiseGainReductionLevel = speechInNoiseGainReductionLevel;
			_noiseReductionMode = noiseReductionMode;
		}

		public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			var affectedAdj = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

			if (changingAdjustment.ThrowIfNull(nameof(changingAdjustment)).Position)
			{
				// Set even if the adjustment is disabled, so the off state holds whatever the
				// adjustment's availability.
				affectedAdj.SetPositionEvenIfDisabled(false);
				
				// Both optional dependencies must be present; the noise reduction mode then
				// becomes Off for level 0 and MonauralNoiseReduction for any non-zero level, such
				// as 2.
				if(_speechInNoiseGainReductionLevel != null && _noiseReductionMode != null)
					_noiseReductionMode.Position = _speechInNoiseGainReductionLevel.Position == 0 ? NoiseReductionMode.Off : NoiseReductionMode.MonauralNoiseReduction;
			}
		}
	}
}
