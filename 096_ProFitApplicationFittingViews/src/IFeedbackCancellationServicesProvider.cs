/*
 * Pairs a command executor for feedback cancellation with the name of that feature.
 */
using ProFit.Application.FittingLogicCore;


namespace ProFit.Application.FittingViews
{
    public interface IFeedbackCancellationServicesProvider
    {
        IFeatureCommandExecutor FeedbackCancellationCommandExecutor { get; }
        string FeatureName { get; }
    }
}
