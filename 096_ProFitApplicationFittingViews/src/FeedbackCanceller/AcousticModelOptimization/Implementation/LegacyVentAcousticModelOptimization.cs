/*
 * Finds vent model corrections for one or both ears, applies them, and can then ask the user
 * whether to rerun a target fit. GetAcousticOptionOptimizationRecommendationsAsync keeps only the
 * requested sides whose feedback canceller is initialized, whose measured real-ear data is not
 * active and that have a vent recommendation service. It then runs that service jointly for both
 * ears or alone for one ear. ApplyAcousticOptionOptimizationRecommendations writes the vent
 * correction index for each side whose current vent is not already optimized and returns those
 * sides, which QueryUserAndPerformOptionalTargetMatch can take as input. The feedback cancellation
 * and real-ear pairs are fixed at construction, while the vent services are looked up again on
 * every recommendation call.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services.VentRecommendation;
using PRINOZO.Fitting.Services.VentRecommendation.Implementation;


using  PRINOZO.VirtualFitting.Features.FeedbackCancellation;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation;

internal class LegacyVentAcousticModelOptimization : IAcousticModelOptimizationImplementation<VentRecommendationResult>
{
    private readonly IReadOnlyPair<IFittingInstrument> _instruments;
    private readonly IReadOnlyPair<IFeedbackCancellationFeature> _feedbackCancellationFeatures;
    private readonly IReadOnlyPair<AutoRealEarMeasurementDataManager> _autoRealEarMeasurementDataManagers;
    
    private readonly IBasicLog _logger;


    internal LegacyVentAcousticModelOptimization(IReadOnlyPair<IFittingInstrument> instruments)
    {
        _instruments = instruments;
        // Resolved once here from each instrument. A side with no instrument or no matching
        // component holds null, and IsVentRecommenderApplicableToSide then rejects or relaxes that
        // side as described there.
        _feedbackCancellationFeatures = new Pair<IFeedbackCancellationFeature>
        {
            Left = _instruments.Left?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>(),
            Right = _instruments.Right?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>()
        };
        _autoRealEarMeasurementDataManagers = new Pair<AutoRealEarMeasurementDataManager>
        {
            Left = _instruments.Left?.AutoRealEarMeasurementDataManager,
            Right = _instruments.Right?.AutoRealEarMeasurementDataManager
        };
        _logger = BasicLogManager.GetLogger(GetType());
    }

    public string OptimizeAcousticModelInstructions => GetOptimizeAcousticModelInstructions();
    
    /// <summary>
    /// Joins four translated paragraphs with a blank line between each pair and no newline after
    /// the last, giving A, NewLine, NewLine, B, NewLine, NewLine, C, NewLine, NewLine, D. Because
    /// it is static, it can be built without an instance.
    /// </summary>
    internal static string GetOptimizeAcousticModelInstructions()
    {
        var stringBuilder = new StringBuilder("");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_vent_01)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_vent_02)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_vent_03)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_vent_04)}");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The await has no ConfigureAwait(false), so the apply step resumes on the caller's captured
    /// context. The returned flags name only the sides that were actually changed.
    /// </summary>
    public async Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(FittingSide requestedSide)
    {
        var recommendations = await GetAcousticOptionOptimizationRecommendationsAsync(requestedSide);
        return ApplyAcousticOptionOptimizationRecommendations(recommendations);
    }

    public FittingSide ApplyAcousticOptionOptimizationRecommendations(IReadOnlyPair<VentRecommendationResult> recommendations)
    {
        var updatedSides = FittingSide.None;


        // Unlike the TALNOMEX variant, this loop uses the plain single-side iterator and caches no
        // pre-adjustment response.
        foreach (var side in recommendations.SupportedSide.GetSingleSideIterator())
        {
            var recommendation = recommendations[side];
            var currentVentIsAlreadyOptimized = recommendation.IsCurrentVentOutModelingAlreadyOptimized;
            
            // Example: for a pair supporting both sides, where Left reports already optimized and
            // Right does not, only Right gets SetMeasuredVentCorrectionIndex and the method
            // returns Right.
            if (!currentVentIsAlreadyOptimized)
            {
                updatedSides = updatedSides.AddSide(side);
                // The correction goes through the instrument's acoustic option side manager, read
                // from _instruments at this point and not from a cached pair.
                _instruments[side].AcousticOptionSideManager.SetMeasuredVentCorrectionIndex(recommendation.VentCorrectionVectorIndex);
                _logger.Info($"The {side} side's acoustic modeling data has been updated to use an optimized vent model.");
            }
            else
            {
                _logger.Info($"The {side} side's current vent model is already optimized.");
            }
        }
        
        return updatedSides;
    }

    public void QueryUserAndPerformOptionalTargetMatch(FittingSide sidesWithRecommendations)
    {
        var hasBeenAcceptedByUser = QueryUserApplyTargetMatch(sidesWithRecommendations, _logger);
        if (!hasBeenAcceptedByUser) return;
        PerformTargetMatchOnRecommendations(sidesWithRecommendations);
    }

    internal static bool QueryUserApplyTargetMatch(FittingSide sideWithRecommendation, IBasicLog logger)
    {
        // Binaural maps to the Both text and Left to the Left text; every other value, including
        // None, falls through to the Right text.
        var sideToken = (sideWithRecommendation == FittingSide.Binaural) ? UITranslator.GetString(IL104.StringConstants.Both) 
            : (sideWithRecommendation == FittingSide.Left) ? UITranslator.GetString(IL104.StringConstants.Left) 
            : UITranslator.GetString(IL104.StringConstants.Right);
        var title = UITranslator.GetString(IL104.StringConstants.optimizing_both_not_allowed_header_01);
        var yesButton = UITranslator.GetString(IL104.StringConstants.btn_got_it);
        var noButton = UITranslator.GetString(IL104.StringConstants.btn_no);
        
        logger.Info("Displaying vent recommendation target match prompt.");
        // The side text is passed as the first argument, and the answer comes back as the text of
        // the chosen button.
        var userResult = SimpleCustomWpfMessageBox.ShowWithCustomButtons(sideToken , title, yesButton, false, noButton);
        // Acceptance is an ordinal match against the yes button text, so any other result,
        // including null, counts as a rejection.
        var hasBeenAcceptedByUser = string.Equals(userResult, yesButton, StringComparison.Ordinal);
        if (hasBeenAcceptedByUser)
        {
            logger.Info("Vent recommendation target match prompt has been accepted.");
            return hasBeenAcceptedByUser;
        }
        logger.Info("Vent recommendation target match prompt has been rejected.");
        return hasBeenAcceptedByUser;
    }

    internal static void PerformTargetMatchOnRecommendations(FittingSide sidesWithRecommendation)
    {
        // Runs a best fit on the given sides through the application controller singleton, using
        // TargetFitAll and the TargetExceeds5Db prompt condition.
        AppController.Instance.SessionController.FittingController.Model.TryExecuteBestFit(
            sidesWithRecommendation, 
            BestFitMode.TargetFitAll,
            BestFitPromptConditions.TargetExceeds5Db);
    }

    public async Task<IReadOnlyPair<VentRecommendationResult>> GetAcousticOptionOptimizationRecommendationsAsync(FittingSide requestedSides)
    {
        var ventRecommendationResults = new Pair<VentRecommendationResult>();


        _logger.Info($"Checking vent recommendation service applicability.");
        // Read from each instrument's marketed hearing aid controller on every call, not cached. A
        // missing controller or component gives null for that side, which fails the applicability
        // check.
        var ventRecommendationServices = _instruments.Convert(ins => ins.MarketedHearingAidController?.HearingAidController?.GetComponent<IVentRecommendationService>());

        var ventRecommendationSide = FittingSide.None;
        //Get applicable sides
        foreach (var side in requestedSides.GetSingleDormerex2SideIterator())
        {
            if (IsVentRecommenderApplicableToSide(side, ventRecommendationServices))
            {
                ventRecommendationSide = ventRecommendationSide.AddSide(side);
            }
        }
        // When no side qualifies, the empty pair is returned and no service is started.
        if (ventRecommendationSide == FittingSide.None)
        {
            _logger.Info($"Vent recommendation service is not applicable.");
            return ventRecommendationResults;
        }

        //Run Services
        _logger.Info($"Starting {ventRecommendationSide} vent recommendation service.");
        if (ventRecommendationSide == FittingSide.Binaural)
        {
            var leftService = ventRecommendationServices.Left;
            var rightService = ventRecommendationServices.Right;
            // The left service drives the joint run and receives the right service. Both
            // candidate-service arguments are null, the shared coherence calculation is passed in,
            // and Item1 and Item2 are stored as Left and Right. ConfigureAwait(false) lets the
            // rest of this method continue off the caller's context.
            var ventRecommendations = await leftService.DetermineVentOutRecommendationOnBothSidesAsync(
                rightService, 
                ventOutCandidateService: null, 
                broadbandForSinglularCandidateServiceIfComparing: null, 
                coherenceCalculationFunction: VentAlgorithmCandidateService.CoherenceCalculation).ConfigureAwait(false);
            ventRecommendationResults.Left = ventRecommendations.Item1;
            ventRecommendationResults.Right = ventRecommendations.Item2;
        }
        else
        {
            // Only one side qualified here. The service pair is indexed through
            // ForceMonaural(Side.Right), and the result is stored under ventRecommendationSide.
            var ventRecommendationResult = await ventRecommendationServices[ventRecommendationSide.ForceMonaural(Side.Right)].DetermineVentOutRecommendationOnThisSideAsync(
                ventOutCandidateService: null,
                coherenceCalculationFunction: VentAlgorithmCandidateService.CoherenceCalculation).ConfigureAwait(false);
            ventRecommendationResults[ventRecommendationSide] = ventRecommendationResult;
        }
        _logger.Info($"The vent recommendation service has finished running.");
        return ventRecommendationResults;
    }

    public void CachePredictedAverageResponseCurveIfNecessary(Side side)
    {
        // legacy code does not need to do this.
    }

    /// <summary>
    /// Uses the same gating as the TALNOMEX variant, but checks the vent recommendation service that
    /// was resolved for this call.
    /// </summary>
    private bool IsVentRecommenderApplicableToSide(Side side, IReadOnlyPair<IVentRecommendationService> ventRecommendationServices)
    {
        // A side qualifies only if its feedback canceller is Initialized, measured real-ear data
        // is not active, and a service was resolved for this call. A null feature fails the first
        // check; a null real-ear manager counts as inactive.
        var feedbackCancellationFeature = _feedbackCancellationFeatures[side];

        var feedbackCancellerSideIsInitialized = feedbackCancellationFeature?.FeedbackCancellerInitializationState == FeedbackCancellerInitializationState.Initialized;
        if (!feedbackCancellerSideIsInitialized)
            return false;


        var rearDataManager = _autoRealEarMeasurementDataManagers[side];
        var isInReDataMode = rearDataManager?.IsMeasuredRealEarActive ?? false;
        if (isInReDataMode)
            return false;

        //Check that we have the necessary components on the Hearing Aid
        var ventServiceIsValid = ventRecommendationServices[side] != null;
        return ventServiceIsValid;
    }
}
