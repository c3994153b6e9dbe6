/*
 * Produces TALNOMEX-based acoustic model recommendations per ear and applies them through each
 * side's acoustic options manager. GetAcousticOptionOptimizationRecommendationsAsync keeps only
 * sides whose feedback canceller is initialized, whose measured real-ear data is inactive and that
 * have a modeling service. It then gets a binaural or monaural recommendation synchronously and
 * wraps it in a completed task. ApplyAcousticOptionOptimizationRecommendations sets the correction
 * index where an update is recommended, caches a pre-adjustment response for every supported side,
 * and records sub-feature state before and after for tracking.
 * CachePredictedAverageResponseCurveIfNecessary caches the original response, and the user prompt
 * is a navigation command.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Managers;
using ProFit.Application.FittingLogicCore.Managers.AutoRealEar;
using ProFit.Application.MVC;
using ProFit.DataTracking;
using ProFit.Framework.Components;
using ProFitStringEnums;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling;
using PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation;

namespace ProFit.Application.FittingViews.FeedbackCanceller.AcousticModelOptimization.Implementation;

/// <summary>
/// Recommends and applies TALNOMEX-based acoustic model corrections per ear. Collaborators are resolved
/// once at construction, so each pair holds null for a side with no instrument or no matching
/// component.
/// </summary>
internal class TalnomexBasedAcousticModelOptimization : IAcousticModelOptimizationImplementation<AcousticModelingRecommendation>
{
    private readonly IReadOnlyPair<IFittingInstrument> _instruments;

    private readonly IReadOnlyPair<TalnomexBasedAcousticModelingService> _talnomexBasedAcousticModelingServices;

    private readonly IReadOnlyPair<IFeedbackCancellationFeature> _feedbackCancellationFeatures;

    private readonly IReadOnlyPair<AutoRealEarMeasurementDataManager> _autoRealEarMeasurementDataManagers;

    private readonly IReadOnlyPair<AcousticOptionsSideManager> _acousticOptionsSideManagers;

    /// <summary>
    /// Only read, to record enabled sides, modeling indices and the version number before and after
    /// recommendations are applied.
    /// </summary>
    private readonly IReadOnlyPair<IAcousticModelOptimizationV2SubFeature> _subFeatures;

    /// <summary>
    /// Executed with a null parameter on the UI dispatcher when the updated acoustic model should
    /// be shown.
    /// </summary>
    private readonly ICommand _navigateToAcousticModelUpdated;

    private readonly IBasicLog _logger;

    internal TalnomexBasedAcousticModelOptimization(
        IReadOnlyPair<IFittingInstrument> instruments,
        IReadOnlyPair<IAcousticModelOptimizationV2SubFeature> subFeatures,
        ICommand navigationCommand)
    {
        _instruments = instruments;
        _navigateToAcousticModelUpdated = navigationCommand;
        // These pairs are resolved here and never refreshed, unlike the legacy class, which looks
        // up its vent services on every recommendation call.
        _talnomexBasedAcousticModelingServices = new Pair<TalnomexBasedAcousticModelingService>
        {
            Left = _instruments[Side.Left]?.VirtualHearingAid?.GetComponent<TalnomexBasedAcousticModelingService>(),
            Right = _instruments[Side.Right]?.VirtualHearingAid?.GetComponent<TalnomexBasedAcousticModelingService>()
        };
        _feedbackCancellationFeatures = new Pair<IFeedbackCancellationFeature>
        {
            Left = _instruments[Side.Left]?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>(),
            Right = _instruments[Side.Right]?.VirtualHearingAid?.GetComponent<IFeedbackCancellationFeature>()
        };
        _autoRealEarMeasurementDataManagers = new Pair<AutoRealEarMeasurementDataManager>
        {
            Left = _instruments[Side.Left]?.AutoRealEarMeasurementDataManager,
            Right = _instruments[Side.Right]?.AutoRealEarMeasurementDataManager
        };
        _acousticOptionsSideManagers = new Pair<AcousticOptionsSideManager>
        {
            Left = _instruments[Side.Left]?.AcousticOptionSideManager,
            Right = _instruments[Side.Right]?.AcousticOptionSideManager
        };
        _subFeatures = subFeatures;
        _logger = BasicLogManager.GetLogger(GetType());
    }

    public string OptimizeAcousticModelInstructions => GetOptimizeAcousticModelInstructions();

    internal static string GetOptimizeAcousticModelInstructions()
    {
        var stringBuilder = new StringBuilder("");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_acoustic_model_01)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_acoustic_model_02)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_acoustic_model_03)}{Environment.NewLine}");
        stringBuilder.Append($"{Environment.NewLine}");
        stringBuilder.Append($"{UITranslator.GetString(IL104.StringConstants.instr_update_acoustic_model_04)}");
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Awaits a task that is already complete, since recommendations are computed synchronously.
    /// The returned flags name only the sides whose model was changed.
    /// </summary>
    public async Task<FittingSide> GetAcousticOptionOptimizationRecommendationsAndApplyIfApplicableAsync(FittingSide requestedSide)
    {
        var recommendations = await GetAcousticOptionOptimizationRecommendationsAsync(requestedSide);
        return ApplyAcousticOptionOptimizationRecommendations(recommendations);
    }

    public FittingSide ApplyAcousticOptionOptimizationRecommendations(IReadOnlyPair<AcousticModelingRecommendation> recommendations)
    {
        // Taken before any side changes, so the tracking record can compare it with the state
        // after the loop. The version number is read from the first sub-feature only.
        var enabledSideBefore = _subFeatures.GetTrueSide(sf => sf.IsTalnomexBasedAcousticModelingEnabled);
        var modelingIndexBefore = _subFeatures.Convert(sf => sf.TalnomexBasedAcousticModelingIndex);
        var versionIndexBefore = _subFeatures.First().TalnomexBasedAcousticModelingVersionNumber;

        var updatedSides = FittingSide.None;
        foreach (var side in recommendations.SupportedSide.GetSingleDormerex2SideIterator())
        {
            var recommendation = recommendations[side];
            // Only recommended sides are changed and reported, and the correction index and the
            // data version index are set together.
            if (recommendation.ModelUpdateIsRecommended)
            {
                updatedSides = updatedSides.AddSide(side);
                _acousticOptionsSideManagers[side].SetTalnomexBasedAcousticModelingCorrectionIndex(recommendation.AcousticModelingIndex,
                    recommendation.ModelingDataVersionIndex);
                _logger.Info($"The {side} side's acoustic modeling data has been updated to use an optimized vent model.");
            }
            // Runs for every supported side, updated or not, passing whether an update was made.
            // Example: Left recommended and Right not gives updatedSides Left, while both sides
            // cache a response, with true and false.
            _instruments[side].AcousticOptionSideManager.AcousticModelUpdateManager.CachePreAdjustmentResponse(recommendation.ModelUpdateIsRecommended);
        }
        // Recorded once after the loop, even when no side was updated, so the After values reflect
        // every correction applied above.
        TrackData.TrackAmo2(new TrackData.AcousticModelOptimizationV2TrackingData
        {
            VersionIndexBefore = versionIndexBefore,
            VersionIndexAfter = _subFeatures.First().TalnomexBasedAcousticModelingVersionNumber,
            EnabledSideBefore = enabledSideBefore,
            EnabledSideAfter = _subFeatures.GetTrueSide(sf => sf.IsTalnomexBasedAcousticModelingEnabled),
            ModelingIndexBefore = modelingIndexBefore,
            ModelingIndexAfter = _subFeatures.Convert(sf => sf.TalnomexBasedAcousticModelingIndex)
        });

        return updatedSides;
    }

    public void QueryUserAndPerformOptionalTargetMatch(FittingSide sidesWithRecommendations)
    {
        // Dispatcher.Invoke runs the command synchronously on the UI thread and blocks the caller
        // until it returns, so navigation happens on the UI thread whichever thread calls this.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            _navigateToAcousticModelUpdated.Execute(null);
        });
    }

    /// <summary>
    /// No await is needed because the services answer synchronously, so every path returns a
    /// completed task.
    /// </summary>
    public Task<IReadOnlyPair<AcousticModelingRecommendation>> GetAcousticOptionOptimizationRecommendationsAsync(FittingSide requestedSides)
    {
        var recommendations = new Pair<AcousticModelingRecommendation>();

        //Get applicable sides
        var applicableSides = FittingSide.None;
        // Sides are checked one at a time. For example, a Binaural request where only Left passes
        // leaves applicableSides as Left and takes the monaural branch.
        foreach (var side in requestedSides.GetSingleDormerex2SideIterator())
        {
            if (IsAcousticModelingRecommenderApplicableToSide(side))
            {
                applicableSides = applicableSides.AddSide(side);
            }
        }
        if (applicableSides == FittingSide.None)
        {
            _logger.Info("Acoustic modeling recommendation service is not applicable for any of the requested sides.");
            return Task.FromResult<IReadOnlyPair<AcousticModelingRecommendation>>(recommendations);
        }

        //Run Services
        if (applicableSides == FittingSide.Binaural)
        {
            _logger.Info("Retrieving acoustic modeling recommendation for both sides.");
            // The left service computes the joint recommendation given the right service;
            // ThisSideRecommendation maps to Left and OtherSideRecommendation to Right.
            var binauralRecommendation = _talnomexBasedAcousticModelingServices[Side.Left].GetBinauralAcousticModelRecommendation( _talnomexBasedAcousticModelingServices[Side.Right]);
            recommendations[Side.Left] = binauralRecommendation.ThisSideRecommendation;
            recommendations[Side.Right] = binauralRecommendation.OtherSideRecommendation;
        }
        else
        {
            _logger.Info($"Retrieving acoustic modeling recommendation for {applicableSides} side.");
            // Here applicableSides is neither None nor Binaural, and both the service pair and the
            // result pair are indexed with it directly.
            var acousticModelingRecommendation = _talnomexBasedAcousticModelingServices[applicableSides].GetMonauralAcousticModelRecommendation();
            recommendations[applicableSides] = acousticModelingRecommendation;
        }

        return Task.FromResult<IReadOnlyPair<AcousticModelingRecommendation>>(recommendations);
    }

    public void CachePredictedAverageResponseCurveIfNecessary(Side side)
    {
        CalculateAndAssignPredictedResponse(_instruments[side]);
    }

    /// <summary>
    /// Stores the original response for the TALNOMEX optimization type, so a later pre-adjustment
    /// response can be compared with it.
    /// </summary>
    internal static void CalculateAndAssignPredictedResponse(IFittingInstrument instrument)
    {
        instrument.AcousticOptionSideManager.AcousticModelUpdateManager
            .CacheOriginalResponse(AcousticModelOptimizationType.Talnomex);
    }

    /// <summary>
    /// Same three gates as the legacy class: the feedback canceller is Initialized (a null feature
    /// fails), measured real-ear data is inactive (a null manager counts as inactive), and a
    /// modeling service was resolved at construction.
    /// </summary>
    private bool IsAcousticModelingRecommenderApplicableToSide(Side side)
    {
        var feedbackCancellationFeature = _feedbackCancellationFeatures[side];

        var feedbackCancellerSideIsInitialized = feedbackCancellationFeature?.FeedbackCancellerInitializationState ==
                                                 FeedbackCancellerInitializationState.Initialized;

        if (!feedbackCancellerSideIsInitialized)
            return false;
        
        var rearDataManager = _autoRealEarMeasurementDataManagers[side];
        var isInReDataMode = rearDataManager?.IsMeasuredRealEarActive ?? false;
        if (isInReDataMode)
            return false;

        //Check that we have the necessary components on the Hearing Aid
        var acousticModelingMecoFeature = _talnomexBasedAcousticModelingServices[side];
        return acousticModelingMecoFeature != null;
    }
}
