/*
 * Checks whether a preset qualifies for low sensitivity and updates the preset's sensitivity.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
	public interface IFeedbackCancellationSensitivityCalculator : IHasPresetIndex
	{
		bool DoesPresetQualifyForLowSensitivity();

		void UpdateFeedbackCancellationSensitivity();
	}
}
