/*
 * Determines which vent correction vector to recommend for one hearing-aid side, and for both
 * sides by pairing with another side's service. When no candidate service is passed in, it gets
 * the prediction model for the aid's style from the factory, and an empty model yields null.
 * Otherwise a candidate service returns predicted vent effects, and the index of the largest one
 * is the recommendation. The result also records whether measured vent correction already uses
 * that index. The both-sides method awaits this side first, then the other side.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;

namespace PRINOZO.Fitting.Services.VentRecommendation.Implementation
{
    /// <summary>
    /// Recommends the measured vent correction vector of this aid (written from its factory, its callers and the vent
    /// recommendation files beside it): the candidate vent size with the largest predicted vent effect of
    /// <see cref="VentAlgorithmCandidateService"/>, run on this aid's feedback canceller calibration and the prediction
    /// model of its style.
    /// </summary>
    public class VentRecommendationService : IVentRecommendationService
    {
        /// <summary>
        /// Optional dependency, so it may be null; it is only passed on to the
        /// VentRecommendationDataProvider built when no candidate service is given.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        /// <summary>
        /// Optional like the parameter access above, and used only in the same place.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFeedbackCancellationInitializationSetter _feedbackCancellationInitializationSetter;

        [NeedsDependency]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        private readonly ICategorizedLogger _categorizedLogger;
        /// <summary>
        /// Stays fixed for the service's lifetime; it is used only when no candidate service is
        /// passed in.
        /// </summary>
        private readonly IVentRecommendationMachineLearningDataProviderFactory _machineLearningDataProviderFactory;

        public VentRecommendationService(Logger logger, IVentRecommendationMachineLearningDataProviderFactory machineLearningDataProviderFactoryOverride = null)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory();
            // Without an override, the service builds the default factory.
            _machineLearningDataProviderFactory = machineLearningDataProviderFactoryOverride ?? new VentRecommendationMachineLearningDataProviderFactory();
        }

        /// <inheritdoc/>
        public async Task<VentRecommendationResult> DetermineVentOutRecommendationOnThisSideAsync(
            IVentAlgorithmCandidateService ventOutCandidateService = null,
            CoherenceCalculationFunction coherenceCalculationFunction = null)
        {
            // An empty prediction model (the shipped ones) predicts no vent effect: no recommendation (null), the side
            // the optimization's callers skip.
            var predictionModel = ventOutCandidateService == null ? _machineLearningDataProviderFactory.CreateVentRecommenderMachineLearningDataProvider(_hearingAidConfiguration.Style) : null;
            // When a candidate service is injected, predictionModel is null, so null == 0 is false
            // and this check is skipped.
            if (predictionModel?.PredictionModelValues.Count == 0)
            {
                _categorizedLogger.Info($"Vent recommendation on the {_hearingAidConfiguration.Side} side: the prediction model is empty, no recommendation");
                return null;
            }

            // The default candidate service reads this aid's parameters and feedback-canceller
            // calibration through the data provider, and scores them with the style's model.
            var candidateService = ventOutCandidateService ?? new VentAlgorithmCandidateService(
                new VentRecommendationDataProvider(_digitalParameterAccess, _feedbackCancellationInitializationSetter), predictionModel);

            var predictedVentEffects = await candidateService.GetVentAlgorithmCandidateAsync(coherenceCalculationFunction).ConfigureAwait(false);
            // IndexOf(Max) picks the first maximum on ties: for effects 0.2, 0.5, 0.5 the result
            // is vector 1. An empty sequence makes Max throw InvalidOperationException.
            var ventCorrectionVectorIndex = predictedVentEffects.ToList().IndexOf(predictedVentEffects.Max());

            // The current model is optimized when it already uses the recommended vector, the case in which the
            // optimization sub-feature's SetVentCorrectionVectorIndex changes nothing.
            var isAlreadyOptimized = _measuredRealEarDataFeature.AcousticModelOptimizationSubFeature is IAcousticModelOptimizationV1SubFeature optimization
                                     && optimization.IsMeasuredVentCorrectionEnabled
                                     && optimization.MeasuredVentVectorIndex == ventCorrectionVectorIndex;

            _categorizedLogger.Info($"Vent recommendation on the {_hearingAidConfiguration.Side} side: vector {ventCorrectionVectorIndex} of predicted vent effects {string.Join(", ", predictedVentEffects)}; already optimized: {isAlreadyOptimized}");
            // The index matches the position in the candidate service's list of predicted effects.
            return new VentRecommendationResult(isAlreadyOptimized, ventCorrectionVectorIndex);
        }

        /// <inheritdoc/>
        public async Task<Tuple<VentRecommendationResult, VentRecommendationResult>> DetermineVentOutRecommendationOnBothSidesAsync(
            IVentRecommendationService otherSideVentRecommendationService,
            IVentAlgorithmCandidateService ventOutCandidateService = null,
            IVentAlgorithmCandidateService broadbandForSinglularCandidateServiceIfComparing = null,
            CoherenceCalculationFunction coherenceCalculationFunction = null)
        {
            var thisSide = await DetermineVentOutRecommendationOnThisSideAsync(ventOutCandidateService, coherenceCalculationFunction).ConfigureAwait(false);
            // Runs only after this side has finished, using the second candidate service and the
            // same coherence function.
            var otherSide = await otherSideVentRecommendationService.DetermineVentOutRecommendationOnThisSideAsync(broadbandForSinglularCandidateServiceIfComparing, coherenceCalculationFunction).ConfigureAwait(false);
            // Item1 is this side and Item2 the other side; either can be null when its model is
            // empty.
            return Tuple.Create(thisSide, otherSide);
        }
    }
}
