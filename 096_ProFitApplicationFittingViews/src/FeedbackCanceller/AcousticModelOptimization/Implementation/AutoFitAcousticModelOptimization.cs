/*
 * Adapts the auto-fit engine to the acoustic model optimization interfaces, so the feedback
 * canceller flow can request, apply and finalize recommendations through one object. Every
 * operation is handed to the AutoFitManager's AutoFitImplementation. Applying results and the
 * target match both pass along the manager's AutoFitResultCache, so they work on the same cached
 * state. The expected order is to get recommendations for the requested sides and apply them. The
 * caller may then run the target match on the sides that received recommendations.
 */
#nullable enable
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using MathNet.Numerics.LinearAlgebra.Double;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Framework.Components;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation
{
    internal class AutoFitAcousticModelOptimization
            : IAcousticModelOptimizationImplementation<AutoFitResult>, IAcousticModelOptimization
    {
        private readonly AutoFitManager _autoFitManager;

        /// <summary>
        /// Per-side data managers, indexed by Side when the original response is cached.
        /// </summary>
        private readonly IReadOnlyPair<AcousticModelUpdateDataManager> _dataManagers;

        public AutoFitAcousticModelOptimization(
                AutoFitManager autoFitManager,
                IReadOnlyPair<AcousticModelUpdateDataManager> dataManagers)
        {
            _autoFitManager = autoFitManager;
            _dataManagers = dataManagers;
        }

        public string OptimizeAcousticModelInstructions
        {
            get
            {
                string optimizeAcousticModelInstructions =
                        UITranslator.GetString(ProFitStringKeys.FC_AutoFitApplyingExpiredInstrumentDataWillRevertToAutofitInstructions);

                string instructionsFooter =
                        UITranslator.GetString(ProFitStringKeys.FC_ClickFinishFcTrainingToFinalizeYourAutomaticAdjustments);

                // The instructions and the footer are joined with the platform newline so they
                // show as two separate lines.
                return string.Join(Environment.NewLine, optimizeAcousticModelInstructions, instructionsFooter);
            }
        }

        /// <exception cref="SessionTimeoutException" />
        public FittingSide ApplyAcousticOptionOptimizationRecommendations(
                IReadOnlyPair<AutoFitResult> recommendations)
        {
            _autoFitManager.AutoFitImplementation.ProcessAutoFitResults(
                    recommendations,
                    _autoFitManager.AutoFitResultCache);

            // The sides reported by the recommendation pair define where results were applied, not
            // the sides the caller asked for.
            return recommendations.SupportedSide;
        }

        public void CachePredictedAverageResponseCurveIfNecessary(
                PRINOZO.Common.ComponentFramework.Data.Side side)
        {
            _dataManagers[side].CacheOriginalResponse(
                    AcousticModelOptimizationType.LinearAdjusted);
        }

        public async Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(
                FittingSide requestedSide)
        {
            var recommendations = await this
                                        .GetAcousticOptionOptimizationRecommendationsAsync(requestedSide)
                                        .ConfigureAwait(false);

            var sidesWithRecommendations = this
                                                   .ApplyAcousticOptionOptimizationRecommendations(
                                                           recommendations);

            // Intersecting keeps only sides that were both requested and supported; e.g.
            // requesting both sides when the results support only the left returns just the left.
            return requestedSide.Intersect(sidesWithRecommendations);
        }

        public Task<IReadOnlyPair<AutoFitResult>> GetAcousticOptionOptimizationRecommendationsAsync(
                FittingSide requestedSides)
        {
            // Generation runs synchronously, with null as its second argument; the result is
            // wrapped in an already completed task to satisfy the async contract.
            IReadOnlyPair<AutoFitResult> results =
                    _autoFitManager.AutoFitImplementation
                                   .GenerateAutoFitResults(
                                           requestedSides,
                                           null);

            return Task.FromResult(results);
        }

        /// <exception cref="SessionTimeoutException" />
        public void QueryUserAndPerformOptionalTargetMatch(
                FittingSide sidesWithRecommendations)
        {
            _autoFitManager.AutoFitImplementation.DoTargetMatchForAutoFit(
                    sidesWithRecommendations,
                    _autoFitManager.AutoFitResultCache);
        }
    }
}
