/*
 * Produces acoustic-model recommendations from simulated per-side feedback-canceller settings.
 * Whether any side's settings recommend Amo2 decides between two paths: the Talnomex-based path
 * and the legacy vent path. GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync
 * applies the recommended correction index to each instrument and returns the sides that had a
 * recommendation. That result is meant to feed QueryUserAndPerformOptionalTargetMatch, which
 * navigates to the model-updated view in Amo2 mode or asks the user about a target match in legacy
 * mode.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation {
    public class SimulatedAcousticModelOptimization : IAcousticModelOptimization {
        private readonly IReadOnlyPair<IFittingInstrument> _instruments;
        private readonly IBasicLog _logger;
        private INavigationServices _navigationServices;
        private IReadOnlyPair<SimulatedMonauralFbcSettingsProvider> _simulationSettings;

        public SimulatedAcousticModelOptimization(IReadOnlyPair<SimulatedMonauralFbcSettingsProvider> simulationSettings, IReadOnlyPair<IFittingInstrument> instruments, INavigationServices navigationServices) {
            // Null or empty pairs are rejected, and navigationServices must be non-null.
            instruments.ThrowIfNullOrEmpty(nameof(instruments));
            simulationSettings.ThrowIfNullOrEmpty(nameof(simulationSettings));

            _instruments = instruments;
            _simulationSettings = simulationSettings;
            _navigationServices = navigationServices.ThrowIfNull(nameof(navigationServices));
            _logger = BasicLogManager.GetLogger(GetType());
        }

        public string OptimizeAcousticModelInstructions => UseAmo2 ? TalnomexBasedAcousticModelOptimization.GetOptimizeAcousticModelInstructions()
                                                                    : LegacyVentAcousticModelOptimization.GetOptimizeAcousticModelInstructions();

        /// <summary>
        /// Evaluated on each access. One side recommending Amo2 switches both sides to the Amo2
        /// path.
        /// </summary>
        private bool UseAmo2 => _simulationSettings.Any(a => a.RecommendingForAmo2);

        public void CachePredictedAverageResponseCurveIfNecessary(Side side) {
            // In legacy mode this does nothing.
            if (UseAmo2) TalnomexBasedAcousticModelOptimization.CalculateAndAssignPredictedResponse(_instruments[side]);
        }

        /// <summary>
        /// The work is synchronous and finishes before the already-completed task is returned.
        /// </summary>
        public Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(FittingSide requestedSide) {
            var recommendations = GetRecommendations(requestedSide);

            // What sides have a recommended target that user should be presented with?
            var sidesWithHasRecommendation = recommendations.GetTrueSide(reco => reco.ModelUpdateIsRecommended);

            recommendations.ForEachSide((reco, side) => {
                IFittingInstrument instrument = _instruments[side];

                if (!reco.ModelUpdateIsRecommended) {
                    // In Amo2 mode, a side without a recommendation has its pre-adjustment
                    // response cache reset.
                    if(UseAmo2) instrument.AcousticOptionSideManager.AcousticModelUpdateManager.CachePreAdjustmentResponse(false); // cached response reset
                    return;
                }

                if (UseAmo2) {
                    // The correction index is set before the pre-adjustment response is cached.
                    instrument.AcousticOptionSideManager.SetTalnomexBasedAcousticModelingCorrectionIndex(reco.AcousticModelingIndex, reco.ModelingDataVersionIndex);
                    instrument.AcousticOptionSideManager.AcousticModelUpdateManager.CachePreAdjustmentResponse(true);
                }
                else instrument.AcousticOptionSideManager.SetMeasuredVentCorrectionIndex(reco.AcousticModelingIndex);
            });

            return Task.FromResult(sidesWithHasRecommendation);
        }

        public void QueryUserAndPerformOptionalTargetMatch(FittingSide sidesWithRecommendation) {
            if (UseAmo2) AfterAmo2Recommendation(sidesWithRecommendation);
            else AfterAmo1Recommendation(sidesWithRecommendation);
        }

        private void AfterAmo1Recommendation(FittingSide sidesWithRecommendations) {
            // If the user declines, no target match is performed.
            if (!LegacyVentAcousticModelOptimization.QueryUserApplyTargetMatch(sidesWithRecommendations, _logger)) return;

            LegacyVentAcousticModelOptimization.PerformTargetMatchOnRecommendations(sidesWithRecommendations);
        }

        private void AfterAmo2Recommendation(FittingSide supportedSide) {
            // Dispatcher.Invoke runs the navigation command on the UI thread and blocks until it
            // has run.
            System.Windows.Application.Current.Dispatcher.Invoke(() => _navigationServices.NavigateToAcousticModelUpdated.Execute(null));
        }

        private IReadOnlyPair<AcousticModelingRecommendation> GetRecommendations(FittingSide requestedSide) {
            // Only the sides yielded from requestedSide are filled in.
            Pair<AcousticModelingRecommendation> recos = new Pair<AcousticModelingRecommendation>();
            foreach (Side side in requestedSide.GetSingleDormerex2SideIterator()) {
                IFittingInstrument instrument = _instruments[side];
                var ventCorrectionIndex = _simulationSettings[side].TargetVentRecommendation;
                // A negative TargetVentRecommendation means no update, for example -1 gives
                // not-recommended with index -1. A value of 3 gives recommended with index 3. The
                // third argument is always 0.
                recos[side] = new AcousticModelingRecommendation(ventCorrectionIndex >= 0, ventCorrectionIndex, 0);
            }

            return recos;
        }
    }
}
