/*
 * Splits optimization into typed steps. The first fetches a per-side pair of T recommendations
 * asynchronously. The second applies that pair and returns a FittingSide.
 */
using System.Threading.Tasks;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization
{
	internal interface IAcousticModelOptimizationImplementation<T> : IAcousticModelOptimization
	{
		Task<IReadOnlyPair<T>> GetAcousticOptionOptimizationRecommendationsAsync(FittingSide requestedSides);
		FittingSide ApplyAcousticOptionOptimizationRecommendations(IReadOnlyPair<T> recommendations);
	}
}
