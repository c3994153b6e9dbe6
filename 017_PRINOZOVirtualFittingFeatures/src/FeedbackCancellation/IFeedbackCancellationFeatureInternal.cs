/*
 * Exposes the feedback cancellation parameter identifier provider to internal callers.
 */
namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation
{
	public interface IFeedbackCancellationFeatureInternal
	{
		IFeedbackCancellationFeatureParameterIdentifierProvider FeedbackCancellationFeatureParameterIdentifierProvider { get; }
	}
}
