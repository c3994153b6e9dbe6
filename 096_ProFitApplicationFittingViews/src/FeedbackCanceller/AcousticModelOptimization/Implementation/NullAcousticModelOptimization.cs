/*
 * Does-nothing implementation: the instructions are empty, recommendations come back as an empty
 * pair, no side is ever reported as updated, and caching and prompting do nothing, so callers can
 * run the same flow when no optimization applies.
 */
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;
using PRINOZO.Common.ComponentFramework.Data;


namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation;


//Null Pattern to prevent many code locations for each and every condition. Makes testing far simpler.
internal class NullAcousticModelOptimization : IAcousticModelOptimizationImplementation<object>
{
    public string OptimizeAcousticModelInstructions => "";

    public FittingSide ApplyAcousticOptionOptimizationRecommendations(IReadOnlyPair<object> recommendations)
    {
        return FittingSide.None;
    }

    public void CachePredictedAverageResponseCurveIfNecessary(Side side)
    {
    }

    public Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(FittingSide requestedSide)
    {
        return Task.FromResult(FittingSide.None);
    }

    public Task<IReadOnlyPair<object>> GetAcousticOptionOptimizationRecommendationsAsync(FittingSide requestedSides)
    {
        // The result is an empty pair rather than null, matching what the other implementations
        // return when no side qualifies.
        return Task.FromResult<IReadOnlyPair<object>>(new Pair<object>());
    }

    public void QueryUserAndPerformOptionalTargetMatch(FittingSide sidesWithRecommendations)
    {
    }
}
