/*
 * Captures the speech-in-noise and transient noise reduction adjustments (enabled flag and
 * position) of an advanced environment classification preset when constructed, and
 * UpdateDestination later writes them back onto a destination preset. A captured value stays null
 * when the source preset or its adjustment is null. A pair is restored only when both its flag and
 * its position were captured. After restoring, UpdateDestination mirrors the binaural
 * speech-in-noise setting and level onto the other side's preset.
 */
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.PresetMovement.Implementation
{
	internal class AecMovementData
	{
		private readonly bool? _isSpeechInNoiseEnabled;
		private readonly int? _speechInNoisePosition;
		private readonly bool? _isTransientsEnabled;
		private readonly int? _transientsPosition;

		/// <summary>
		/// The values are copied into nullable value-type fields here, so later changes to the
		/// source preset are not seen by UpdateDestination.
		/// </summary>
		public AecMovementData(IAdvancedEnvironmentClassificationFeaturePreset sourceAecFeaturePreset)
		{
			if (sourceAecFeaturePreset != null)
			{
				_isSpeechInNoiseEnabled = sourceAecFeaturePreset.SpeechInNoiseGainReductionLevel?.Enabled;
				_speechInNoisePosition = sourceAecFeaturePreset.SpeechInNoiseGainReductionLevel?.Position;
				_isTransientsEnabled = sourceAecFeaturePreset.TransientNoiseReductionLevel?.Enabled;
				_transientsPosition = sourceAecFeaturePreset.TransientNoiseReductionLevel?.Position;
			}
		}

		public void UpdateDestination(IAdvancedEnvironmentClassificationFeaturePreset aecFeaturePreset, IAdvancedEnvironmentClassificationFeaturePreset otherSideAecFeaturePreset)
		{
			if (aecFeaturePreset != null)
			{
				RestoreSpeechInNoiseGainReductionLevelAdjustment(aecFeaturePreset);

				RestoreTransientsAdjustment(aecFeaturePreset);

				if (otherSideAecFeaturePreset != null)
				{
					// Only when binaural speech-in-noise is on for this side is the other side
					// switched on and given this side's just-restored level, so both sides end
					// with the same level.
					if (aecFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled?.Position == true)
					{
						otherSideAecFeaturePreset.IsBinauralSpeechInNoiseGainReductionEnabled?.TrySetPosition(true);

						otherSideAecFeaturePreset.SpeechInNoiseGainReductionLevel?.TrySetPosition(aecFeaturePreset.SpeechInNoiseGainReductionLevel.Position);
					}
				}
			}
		}

		private void RestoreTransientsAdjustment(IAdvancedEnvironmentClassificationFeaturePreset aecFeaturePreset)
		{
			if (_isTransientsEnabled != null && _transientsPosition != null)
			{
				// Enabled is written before the position, and the position goes through the
				// even-if-disabled setter, so a captured disabled state still restores its
				// position.
				aecFeaturePreset.TransientNoiseReductionLevel.Enabled = _isTransientsEnabled.Value;
				aecFeaturePreset.TransientNoiseReductionLevel.SetPositionEvenIfDisabled(_transientsPosition.Value);
			}
		}

		private void RestoreSpeechInNoiseGainReductionLevelAdjustment(IAdvancedEnvironmentClassificationFeaturePreset aecFeaturePreset)
		{
			if (_isSpeechInNoiseEnabled != null && _speechInNoisePosition != null)
			{
				aecFeaturePreset.SpeechInNoiseGainReductionLevel.Enabled = _isSpeechInNoiseEnabled.Value;
				aecFeaturePreset.SpeechInNoiseGainReductionLevel.SetPositionEvenIfDisabled(_speechInNoisePosition.Value);
			}
		}
	}
}
