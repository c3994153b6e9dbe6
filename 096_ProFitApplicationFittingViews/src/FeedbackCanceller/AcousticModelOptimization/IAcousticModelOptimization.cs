/*
 * Internal contract for acoustic model optimization. An async step gets recommendations for the
 * requested sides and applies them where applicable, then returns a FittingSide. That result can
 * be passed to QueryUserAndPerformOptionalTargetMatch, which asks the user about an optional
 * target match.
 */
using System.Threading.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization
{
	internal interface IAcousticModelOptimization
	{
		string OptimizeAcousticModelInstructions { get; }
		Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(FittingSide requestedSide);
		void QueryUserAndPerformOptionalTargetMatch(FittingSide sidesWithRecommendations);
		void CachePredictedAverageResponseCurveIfNecessary(PRINOZO.Common.ComponentFramework.Data.Side side);
	}
}
