/*
 * A rule with one parameterless Apply step that takes no inputs.
 */
namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
	public interface IFeedbackCancellationModeCanBeEnabledRule
	{
		void Apply();
	}
}
