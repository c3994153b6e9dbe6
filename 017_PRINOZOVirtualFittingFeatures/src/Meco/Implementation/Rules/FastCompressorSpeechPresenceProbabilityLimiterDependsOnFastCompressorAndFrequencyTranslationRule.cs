/*
 * Keeps a boolean adjustment in step with two inputs: an integer compressor adjustment and a
 * boolean frequency-translation adjustment. The class serves as a dependency rule for either input
 * changing. Each public Apply takes the new value of the input that changed from the event and
 * reads the other input's current Position, then passes both to the private Apply, which decides
 * the result. When translation is on, the affected adjustment is forced to false. Otherwise it is
 * tried at true only for a compressor position above zero.
 */
#region Imported Namespaces
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
#endregion

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules
{
	public class FastCompressorSpeechPresenceProbabilityLimiterDependsOnFastCompressorAndFrequencyTranslationRule : IAdjustmentPositionDependencyRule<bool, bool>, IAdjustmentPositionDependencyRule<int, bool>
	{
		private readonly IAdjustment<int> _fastCompressorAdjustment;
		/// <summary>
		/// Not null-checked in the constructor; when it is null, translation counts as off in the
		/// compressor-driven Apply.
		/// </summary>
		private readonly IAdjustment<bool> _frequencyTranslationEnabledAdjustment;

		public FastCompressorSpeechPresenceProbabilityLimiterDependsOnFastCompressorAndFrequencyTranslationRule(
			IAdjustment<int> fastCompressorAdjustment,
			IAdjustment<bool> frequencyTranslationEnabledAdjustemnt)
		{
			_fastCompressorAdjustment = fastCompressorAdjustment.ThrowIfNull(nameof(fastCompressorAdjustment));
			_frequencyTranslationEnabledAdjustment = frequencyTranslationEnabledAdjustemnt;
		}

		/// <summary>
		/// Runs when the compressor changes. The compressor value is the event's NewPosition, and
		/// the translation flag is the stored adjustment's current Position, or false if that
		/// adjustment is null.
		/// </summary>
		public void Apply(IReadOnlyAdjustment<int> changingAdjustment, PositionChangedEventArgs<int> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			Apply(
				fastCompressorSpeechPresenceProbabilityLimiterAdjustment: affectedAdjustment,
				isFrequencyTranslationEnabled: _frequencyTranslationEnabledAdjustment?.Position ?? false,
				fastCompressorPosition: positionChangeInfo.NewPosition);
		}

		/// <summary>
		/// Runs when the translation flag changes. The flag is the event's NewPosition, and the
		/// compressor value is the stored compressor adjustment's current Position.
		/// </summary>
		public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
		{
			Apply(
				fastCompressorSpeechPresenceProbabilityLimiterAdjustment: affectedAdjustment,
				isFrequencyTranslationEnabled: positionChangeInfo.NewPosition,
				fastCompressorPosition: _fastCompressorAdjustment.Position);
		}

		private void Apply(IAdjustment<bool> fastCompressorSpeechPresenceProbabilityLimiterAdjustment, bool isFrequencyTranslationEnabled, int fastCompressorPosition)
		{
			// Translation on overrides the compressor, and false is applied even to a disabled
			// position. With translation off, compressor position 3 tries true and position 0
			// tries false; whether the value sticks depends on TrySetPosition.
			if (isFrequencyTranslationEnabled)
			{
				fastCompressorSpeechPresenceProbabilityLimiterAdjustment.SetPositionEvenIfDisabled(false);
			}
			else
			{
				fastCompressorSpeechPresenceProbabilityLimiterAdjustment.TrySetPosition(fastCompressorPosition > 0);
			}
		}

	}
}
