/*
 * Recommends whether to replace real-ear modeling data, and with which candidate index. It scores
 * candidate feedback paths against the measured path and turns the scores into probabilities.
 * Normalized priors and per-candidate log-likelihoods combine into posteriors in
 * ProcessAcousticFeedbackPath. ComputeAcousticModelVariables averages the candidate RECD rows by
 * those posteriors and picks the closest raw modeled row. RecommendModelUpdateForCandidate then
 * weighs how far that row's coupler difference lies from the current one. Symmetric binaural pairs
 * share one prior, multiply their posteriors and receive the same recommendation; other pairs run
 * each side separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;
using PRINOZO.VirtualFitting.Binaural.Framework;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace PRINOZO.VirtualFitting.Services.TalnomexBasedAcousticModeling.Implementation
{
    /// <summary>
    /// TALNOMEX-based acoustic modeling service.
    /// </summary>
    public class TalnomexBasedAcousticModelingService : ITalnomexBasedAcousticModelingService, IVirtualFittingService
    {
        #region private fields

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Attribute-marked fields are not assigned in the constructor, and the methods read most
        /// of them without null checks; only the two other-side fields are tested for null, in
        /// ProcessSidesTogether.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;
        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        /// <summary>
        /// When this field or the other-side configuration is null, ProcessSidesTogether returns
        /// false, so a binaural request runs each side on its own.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IAcousticOptionsFeature _otherSideAcousticOptionsFeature;
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsBinauralDependency]
        private readonly IHearingAidConfiguration _otherSideHearingAidConfiguration;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        /// <summary>
        /// Both providers are set from the constructor's overrides or from default implementations,
        /// and both are read again on every recommendation.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IAcousticFeedbackPathProvider _acousticFeedbackPathProvider;
        [SubMembersNeedDependencies]
        private readonly ITalnomexBasedAcousticModelingDataProvider _talnomexBasedAcousticModelingDataProvider;
        [NeedsDependency]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        #endregion

        #region private constants

        /// <summary>
        /// This is the per-band limit on the absolute difference between the current and candidate
        /// RECD values; a band counts as deviating only when it is strictly above the limit.
        /// </summary>
        private const double AbsoluteDeviationThreshold = 2.0d;
        /// <summary>
        /// This is the limit on the weighted share of deviating bands; an update is recommended
        /// only when the share is strictly greater.
        /// </summary>
        private const double PercentAboveAbsoluteDeviationThreshold = 0.2d;
        /// <summary>
        /// Both the log-likelihoods and the log priors are scaled by this weight, so at 0.5 each
        /// contributes half of every log posterior.
        /// </summary>
        private const double WeightTowardMeasuredFbPath = 0.5d;
        /// <summary>
        /// Squared, this sets a lower bound of 1.0 on the estimated mean squared error used in the
        /// log-likelihoods.
        /// </summary>
        private const double NoiseFloorRootMeanSquaredErrorInDb = 1.0d;
        /// <summary>
        /// Cast to int, this is the number of leading samples of the measured path that are
        /// averaged into the noise floor.
        /// </summary>
        private const double NoiseFloorRootMeanSquaredErrorEffectiveNObservations = 3;

        /// <summary>
        /// This vector is dot-multiplied with the squared differences between the measured path and
        /// each candidate row. Its length must equal the measured path length, or
        /// ProcessAcousticFeedbackPath throws; positions weighted 0 add nothing to the error.
        /// </summary>
        private static readonly Vector<double> _feedbackPathWeights = CreateVector.DenseOfEnumerable(new[]
        {
            0, 0, 3.09057075091239E-13, 5.30502586203472E-09, 2.73475450334201E-06, 0.000191307486344865,
            0.00380275718957263, 0.0282869902089198, 0.0471997412670738, 0.0473408837005945, 0.0473408839228979,
            0.0473408839228979, 0.0473408839228979, 0.0473408839228979, 0.0473408839228979, 0.0473408839228979,
            0.0473408839228979, 0.0473408839228979, 0.0473408839228979, 0.0473408839228979, 0.0473408839228979,
            0.0473408839204726, 0.0473408740778442, 0.0473378194704006, 0.0471997412670738, 0.0456741870276232,
            0.0398046237770152, 0.02964712242588, 0.0194553860982555, 0.0119076977622519, 0.00705230990315256,
            0.00411090082607663, 0.00237543076175204, 0.00136491780753865, 0.000781132493365349, 0.000445690359980748,
            0.000253720708900024, 0.000144197466497568, 8.18587584622255E-05, 4.64383073688749E-05,
            2.63369450484386E-05, 1.49377734772542E-05, 8.4756627139774E-06, 4.81225924428857E-06,
            2.73475450334201E-06, 1.55587920055381E-06, 8.86349476087494E-07, 5.05684300080895E-07,
            2.88977828783714E-07, 1.65431322063812E-07, 9.48833265980135E-08, 5.45287710589589E-08, 3.14025141766892E-08,
            1.81234309512584E-08, 1.04829548217253E-08, 6.07743608157413E-09, 3.53161245742327E-09, 2.05712666427212E-09,
            1.20116016663144E-09, 7.03083149502411E-10, 4.12562739837047E-10, 2.42694791751531E-10, 1.43128387973691E-10,
            8.46236870884862E-11, 5.01606854471346E-11, 2.98087288626392E-11, 1.77596235549249E-11, 1.0608044308964E-11,
            6.35254671479161E-12, 3.81389738586029E-12, 2.29561679343561E-12, 1.38526442874983E-12, 8.38052287733378E-13,
            5.08286990543239E-13, 3.09057075091239E-13, 1.8838175037278E-13, 1.15114588936572E-13, 7.05235848028001E-14,
            4.33085660139419E-14, 2.66578940318827E-14, 1.64509480125774E-14, 1.01754106557029E-14, 6.31758450834444E-15,
            3.92089687456319E-15, 2.44924657311856E-15, 1.52420924078194E-15, 9.56572695939008E-16, 5.99171908445313E-16,
            3.78424363228619E-16, 2.41771120951617E-16, 1.47165030144463E-16, 9.46060908071546E-17, 6.30707272047698E-17,
            4.20471514698465E-17, 2.10235757349233E-17, 2.10235757349233E-17, 1.05117878674616E-17, 1.05117878674616E-17, 
            1.05117878674616E-17, 0
        });

        /// <summary>
        /// Weights the squared difference between each raw modeled RECD row and the
        /// posterior-averaged RECD; its length must equal the row length, or
        /// ComputeAcousticModelVariables throws.
        /// </summary>
        private static readonly Vector<double> _recdHaWeights = CreateVector.DenseOfEnumerable(new[]
        {
            0.0164600362881591, 0.0166780894664769, 0.0168200051105121, 0.0169083244778739, 0.0169610239771512,
            0.0169912650394336, 0.0170080110253559, 0.0170169940768657, 0.0170216824938997, 0.0170240748665934,
            0.0170252747993268, 0.0170258698117898, 0.0170261633077317, 0.0170263082328912, 0.0170263803316142,
            0.0170264166938647, 0.0170264353923243, 0.0170264452440207, 0.0170264505806288, 0.0170264535561145,
            0.0170264552589049, 0.0170264562489154, 0.0170264568184414, 0.0170264571197667, 0.0170264572273705,
            0.0170264571666474, 0.0170264569233495, 0.017026456438314, 0.0170264555849346, 0.0170264541183247, 
            0.0170264515703575, 0.0170264470352749, 0.0170264387292774, 0.0170264230796625, 0.0170263928348803,
            0.0170263331513145, 0.0170262135579027, 0.0170259717042073, 0.0170254812192078, 0.0170244900350735,
            0.0170225064952749, 0.0170185987700225, 0.0170110613405239, 0.0169968979397512, 0.0169710868245847, 
            0.0169256500222848, 0.0168486595533348, 0.016723479339201, 0.0165287203522291, 0.016239478822097, 
            0.0158302857729943, 0.0152797016133498, 0.014575694792534, 0.0137201923403881, 0.012731021072163, 
            0.011640211754089, 0.0104890485795092, 0.00932150938331562, 0.00817813228360139, 0.00709178037036421, 
            0.00608577362765472, 0.00517402069233047, 0.0043624001120938, 0.00365065729512471, 0.00303429921176514, 
            0.00250621119097499, 0.00205790283287474, 0.00168039664801614, 0.00136482003064424, 0.00110277190183729, 
            0.000886528414939023, 0.000709139035576654, 0.00056445098980004
        });

        // Appendix A.2 candidate RECDHA filter weights
        private static readonly Vector<double> _candidateRecdWeights = CreateVector.DenseOfEnumerable(new[]
        {
            9.67286877917937E-05, 0.00260937184368912, 0.00937594050857159, 0.0130859276846754, 0.0135927775298074,
            0.0136269921289517, 0.0136289861899356, 0.013629122748355, 0.0136291356350175, 0.0136291374100658,
            0.0136291377626836, 0.0136291378574011, 0.0136291378874569, 0.0136291378945884, 0.0136291378884524, 
            0.0136291378683472, 0.0136291378262248, 0.0136291377431214, 0.0136291375790043, 0.0136291372510644,
            0.0136291365896724, 0.0136291352516186, 0.0136291325542388, 0.0136291271686489, 0.0136291165727469,
            0.0136290961133524, 0.0136290574633002, 0.0136289861899356, 0.0136288580891543, 0.0136286339032296,
            0.0136282520546375, 0.0136276191147911, 0.0136265979016801, 0.0136249933657805, 0.0136225367628454,
            0.0136188689900099, 0.0136135243278601, 0.0136059161285781, 0.0135953261648275, 0.0135808993639996, 
            0.0135616454756396, 0.0135364488570353, 0.0135040870364667, 0.0134632580683841, 0.0134126159872999,
            0.0133508129637202, 0.0132765461347791, 0.01318860658917, 0.0130859276846754, 0.0129676298042365, 
            0.0128330588278027, 0.0126818160011033, 0.0125137774819265, 0.012329102579978, 0.0121282305031743, 
            0.0119118662012506, 0.011680956582219, 0.0114366589091651, 0.0111803035268922, 0.0109133532078593, 
            0.010637361356357, 0.0103539310997295, 0.0100646769687219, 0.00977119047361442, 0.00947501046462986, 
            0.00917759876315489, 0.00888032119363128, 0.00858443385271162, 0.00829107423045305, 0.008001256647582, 
            0.00771587138678226, 0.00743568686439542, 0.00716135420006565, 0.00689341358384262, 0.00663230190224145,
            0.00637836115758718, 0.00613184729140548, 0.00589293909733861, 0.00566174697845769, 0.00543832136574428, 
            0.00522266066788746, 0.00501471866718102, 0.00481441131257556, 0.00462162288956293, 0.00443621156846065, 
            0.00425801434880463, 0.00408685142892078, 0.0039225300372343, 0.00376484776630025, 0.00361359545260032,
            0.00346855964544028, 0.00332952470728702, 0.00319627458599614, 0.00306859429690976, 0.00294627114998963, 
            0.00282909575417342, 0.00271686282813515, 0.00260937184368911, 0.00250642752526581, 0.00240784022624872
        });

        #endregion

        /// <summary>
        /// Constructor for the <see cref="TalnomexBasedAcousticModelingService"/>.
        /// </summary>
        /// <param name="logger">A <see cref="Logger"/>.</param>
        /// <param name="acousticFeedbackPathProviderOverride">An optional override to modify how the measured acoustic feedback path is obtained.</param>
        /// <param name="talnomexBasedAcousticModelingDataProviderOverride">An optional override to modify where to obtain data needed for the TALNOMEX-based acoustic modeling service.</param>
        public TalnomexBasedAcousticModelingService(Logger logger,
            IAcousticFeedbackPathProvider acousticFeedbackPathProviderOverride = null,
            ITalnomexBasedAcousticModelingDataProvider talnomexBasedAcousticModelingDataProviderOverride = null)
        {
            // Only the logger is checked; null provider overrides are replaced by defaults below
            // rather than rejected.
            logger.ThrowIfNull(nameof(logger));

            _categorizedLogger = logger.BindCategory();

            // A null override selects the default provider, so callers pass only the providers
            // they want to replace.
            _acousticFeedbackPathProvider = acousticFeedbackPathProviderOverride
                ?? new AcousticFeedbackPathProvider();
            _talnomexBasedAcousticModelingDataProvider = talnomexBasedAcousticModelingDataProviderOverride
                ?? new TalnomexBasedAcousticModelingDataProvider();
        }

        public Spectrum AcousticMeasuredFeedbackPath
        {
            get
            {
                // This is the same provider path that ProcessAcousticFeedbackPath scores as the
                // measured path; a non-null result is wrapped as a Broadband100 spectrum and null
                // passes through.
                var measuredFeedbackPath = _acousticFeedbackPathProvider.GetModeledFeedbackPath();
                return measuredFeedbackPath != null
                    ? new Spectrum(measuredFeedbackPath, SpectrumDefinition.Broadband100)
                    : null;
            }
        }

        /// <summary>
        /// Each call re-reads the provider data and recomputes everything; nothing is cached
        /// between calls.
        /// </summary>
        public AcousticModelingRecommendation GetMonauralAcousticModelRecommendation()
        {
            // The support check runs before any logging or provider access, so an unsupported
            // device fails at once with NotSupportedException.
            if (_measuredRealEarDataFeature.SupportedAcousticModelOptimizationType !=
                AcousticModelOptimizationType.Automatic)
            {
                throw new System.NotSupportedException("Acoustic Model Optimization is not supported for this device.");
            }

            _categorizedLogger.Debug(
                $"Beginning monaural AMO2 algorithm on the {_hearingAidConfiguration.Side} side.");

            // Right-hand side of Eq. 2 numerator
            var normalizedPriorProbabilities = GetNormalizedPriorProbability();

            // Eq. 2
            var normalizedPosteriorProbabilities = ProcessAcousticFeedbackPath(normalizedPriorProbabilities);

            // Section 3.1
            var amoRecommendation = GetAcousticModelRecommendationPrivate(
                normalizedPosteriorProbabilities);

            var recommendationText =
                amoRecommendation.ModelUpdateIsRecommended ? "recommending" : "not recommending";
            _categorizedLogger.Debug(
                $"AMO2 is {recommendationText} an update to real-ear modeling data for the {_hearingAidConfiguration.Side} side.");

            return amoRecommendation;
        }

        /// <summary>
        /// otherSideModelingService is the paired instance. In the joint path its own providers
        /// supply its candidates and measured path, while this side's prior is reused for it.
        /// </summary>
        public BinauralAcousticModelingRecommendation GetBinauralAcousticModelRecommendation(
            TalnomexBasedAcousticModelingService otherSideModelingService)
        {
            if (_measuredRealEarDataFeature.SupportedAcousticModelOptimizationType !=
                AcousticModelOptimizationType.Automatic)
            {
                throw new System.NotSupportedException("Acoustic Model Optimization is not supported for this device.");
            }

            // Joint processing needs both other-side fields present, equal styles and matching
            // acoustic options; otherwise control falls through to the per-side runs below.
            if (ProcessSidesTogether())
            {
                _categorizedLogger.Info("Beginning binaural AMO2 algorithm for symmetric " +
                                        "sides (recommendation will match between sides).");

                // Right-hand side of Eq. 2 numerator
                var normalizedPriorProbabilities = GetNormalizedPriorProbability();
                // Eq. 2 this ear
                var normalizedPosteriorProbabilities = ProcessAcousticFeedbackPath(normalizedPriorProbabilities);
                // Eq. 2 other ear
                var otherSideNormalizedPosteriorProbabilities = otherSideModelingService.ProcessAcousticFeedbackPath(
                    normalizedPriorProbabilities);
                // Eq. 15
                var binauralAveragePosteriorProbabilities = AveragePosteriorProbabilities(
                    normalizedPosteriorProbabilities, otherSideNormalizedPosteriorProbabilities);

                // Section 3.1
                var amoRecommendation = GetAcousticModelRecommendationPrivate(
                    binauralAveragePosteriorProbabilities);

                var recommendationText =
                    amoRecommendation.ModelUpdateIsRecommended ? "recommending" : "not recommending";
                _categorizedLogger.Debug(
                    $"AMO2 is {recommendationText} an update to real-ear modeling data for both sides.");

                // Both sides receive the same recommendation object, so they always agree in this
                // path.
                return new BinauralAcousticModelingRecommendation(amoRecommendation, amoRecommendation);
            }

            _categorizedLogger.Debug("Running AMO2 individually on each side of " +
                                     "a binaural pair (sides are not symmetric and may " +
                                     "receive different recommendations).");
            // Each monaural call repeats its own support check, so the other side can still throw
            // NotSupportedException after this side has passed its check.
            var thisSideRecommendation = GetMonauralAcousticModelRecommendation();
            var otherSideRecommendation = otherSideModelingService.GetMonauralAcousticModelRecommendation();
            return new BinauralAcousticModelingRecommendation(thisSideRecommendation, otherSideRecommendation);
        }

        #region Private Methods

        /// <summary>
        /// This method is internal so that a paired instance can compute posteriors from this
        /// side's prior. The candidate matrix the provider returns is changed in place by the
        /// noise-floor step. Candidate rows, the measured path and the prior must all share one
        /// length per row and one row per prior entry; otherwise the method throws.
        /// </summary>
        internal Vector<double> ProcessAcousticFeedbackPath(Vector<double> normalizedPriorProbabilities)
        {
            var candidatePaths = _talnomexBasedAcousticModelingDataProvider.GetFeedbackCandidateData();
            var measuredFeedbackPath = CreateVector.DenseOfEnumerable(_acousticFeedbackPathProvider.GetModeledFeedbackPath());

            // The noise floor is power-summed into every candidate value. With a candidate at -40
            // and a floor at -40, 10·log10(10^-4 + 10^-4) ≈ -36.99. Candidates near or below the
            // floor rise toward it, while those far above it barely change.
            var measuredNoiseFloor = EstimateNoiseFloor(measuredFeedbackPath);

            // Eq. 3, and preprocess with noise floor
            candidatePaths.MapInplace(val 
                => 10.0 * Math.Log10(Math.Pow(10.0, val / 10.0) + Math.Pow(10.0, measuredNoiseFloor / 10.0)), 
                Zeros.AllowSkip);

            // Eq. 4
            var candidatePathsX = candidatePaths.EnumerateRows();
            // processedIndex ties each row's error to the same slot in meanSquaredError, which is
            // sized to the candidate row count.
            int processedIndex = 0;
            var meanSquaredError = CreateVector.Dense<double>(candidatePaths.RowCount);
            foreach (var candidateData in candidatePathsX)
            {
                // A single mismatched row aborts the whole computation rather than being skipped.
                if (candidateData.Count != measuredFeedbackPath.Count)
                {
                    throw new InvalidOperationException($"Vector length mismatch between candidate (length: {candidateData.Count}) and measured path (length: {measuredFeedbackPath.Count}).");
                }

                var pathDifference = measuredFeedbackPath - candidateData;
                pathDifference.MapInplace(d => Math.Pow(d, 2.0), Zeros.AllowSkip); 

                if (pathDifference.Count != _feedbackPathWeights.Count)
                {
                    throw new InvalidOperationException($"Vector length mismatch between distance from measured (length: {pathDifference.Count}) and path weights (length: {_feedbackPathWeights.Count}).");
                }

                // Multiplying two vectors gives a dot product here, so each candidate gets one
                // weighted sum of squared differences.
                var meanSquaredErrorFromMeasuredPath = pathDifference * _feedbackPathWeights; 
                meanSquaredError[processedIndex] = meanSquaredErrorFromMeasuredPath;
                processedIndex++;
            }

            //Eq. 5
            var minError = meanSquaredError.Min();
            // The smallest error serves as the variance estimate but never drops below 1.0. For
            // example, a best match with error 0.3 still yields 1.0, which keeps a near-perfect
            // match from making the likelihoods arbitrarily sharp.
            var estimatedMeanSquaredError = Math.Max(minError, Math.Pow(NoiseFloorRootMeanSquaredErrorInDb, 2.0));

            // Eq. 6
            var logLikelihoods = meanSquaredError.Map(e 
                => -1.5 * (e / estimatedMeanSquaredError + Math.Log(estimatedMeanSquaredError) +
                           Math.Log(2 * Math.PI)));

            // Eq. 7
            logLikelihoods.MapInplace(l =>
                WeightTowardMeasuredFbPath * l);

            // Left-hand side of Eq. 2 numerator
            if (normalizedPriorProbabilities.Count != logLikelihoods.Count)
            {
                // The prior comes from this instance's provider in the monaural path and from the
                // calling instance in the joint path; either way it needs one entry per candidate
                // row.
                throw new InvalidOperationException($"Vector length mismatch between normalized prior probabilities (length: {normalizedPriorProbabilities.Count}) and log likelihoods (length: {logLikelihoods.Count}).");
            }
            // Log priors are scaled by the same weight as the log-likelihoods, and the two are
            // summed into one log posterior per candidate.
            var logLikelihoodProbabilities = normalizedPriorProbabilities.Map(p 
                => WeightTowardMeasuredFbPath * Math.Log(p), 
                Zeros.AllowSkip);

            var weightedLogPosteriorProbability = logLikelihoods + logLikelihoodProbabilities; 

            // Subtracting the largest log posterior before exponentiating keeps the biggest term
            // at exp(0) = 1, so the terms cannot all underflow; normalizing then turns them into
            // probabilities. For example, log posteriors -100 and -102 become 1 and exp(-2) ≈
            // 0.135, which normalize to about 0.881 and 0.119.
            return NormalizeVectorData(weightedLogPosteriorProbability.Map<double>(p 
                    => Math.Exp(p - weightedLogPosteriorProbability.Max()), 
                Zeros.AllowSkip));
        }

        /// <summary>
        /// Finds the raw modeled RECD row closest to the posterior average, then decides whether
        /// switching to it is worthwhile. When it is not, the shared NoModelingRecommendation is
        /// returned and the found index is dropped.
        /// </summary>
        private AcousticModelingRecommendation GetAcousticModelRecommendationPrivate(
            Vector<double> normalizedPosteriorProbabilities)
        {
            var rawModeledRecdHAs = _talnomexBasedAcousticModelingDataProvider.GetRawModelingRecdHAData();
            var acousticModelingCorrectionIndex =
                ComputeAcousticModelVariables(normalizedPosteriorProbabilities, rawModeledRecdHAs);

            _categorizedLogger.Debug(
                $"AMO2 identified candidate correction index of {acousticModelingCorrectionIndex} for {_hearingAidConfiguration.Side} side.");

            // The chosen index selects which modeled coupler difference is fetched for comparison
            // with the current fitting's RECD.
            var modeledCoupler = _acousticViewConversionService.GetTalnomexModeledRealEarCouplerDifferenceForHearingAid(
                0,
                acousticModelingCorrectionIndex);

            // Section 3.1
            var modelUpdateIsRecommended =
                RecommendModelUpdateForCandidate(modeledCoupler.ValuesList.AsList());

            // Section 3.2 model version number.
            var modelVersionNumber = GetModelVersionNumber();

            // The version number is fetched above either way but is used only when an update is
            // recommended.
            if (!modelUpdateIsRecommended)
            {
                return AcousticModelingRecommendation.NoModelingRecommendation;
            }

            return new AcousticModelingRecommendation(
                modelUpdateIsRecommended, acousticModelingCorrectionIndex, modelVersionNumber);
        }

        /// <summary>
        /// The provider's prior data is rescaled to sum to 1 on each call; in the joint binaural
        /// path this one vector serves both sides.
        /// </summary>
        private Vector<double> GetNormalizedPriorProbability()
        {
            var priorProbability = _talnomexBasedAcousticModelingDataProvider.GetPriorProbabilityData();

            return NormalizeVectorData(priorProbability);
        }

        private static Vector<double> AveragePosteriorProbabilities(Vector<double> thisSidePosteriorProbability, 
            Vector<double> otherSidePosteriorProbability)
        {
            if (thisSidePosteriorProbability.Count != otherSidePosteriorProbability.Count)
            {
                throw new InvalidOperationException($"Vector length mismatch between sides' posterior probabilities (this side length: {thisSidePosteriorProbability.Count}, other side length: {otherSidePosteriorProbability.Count}).");
            }
            // Multiplying the posteriors element-wise and renormalizing favors candidates that
            // both sides find likely. For example, [0.6, 0.4] and [0.5, 0.5] give [0.3, 0.2],
            // which normalizes to [0.6, 0.4].
            var binauralPosteriorProbability = thisSidePosteriorProbability.PointwiseMultiply(
                otherSidePosteriorProbability); // Eq. 15.

            return NormalizeVectorData(binauralPosteriorProbability);
        }

        private static Vector<double> NormalizeVectorData(Vector<double> source)
        {
            // Each entry is divided by the total so the result sums to 1; for example, [2, 6]
            // becomes [0.25, 0.75].
            var vectorSum = source.Sum();
            return source.Map(v => v / vectorSum, Zeros.AllowSkip); // Eq. 2, Section A.2
        }

        /// <summary>
        /// Returns the index of the best raw modeled row, not its error; the caller passes that
        /// index to the acoustic view conversion service.
        /// </summary>
        private int ComputeAcousticModelVariables(Vector<double> posteriorProbabilities, Matrix<double> rawModeledRecdHAs)
        {
            // TransposeThisAndMultiply computes candidatesᵀ·p, so the candidate matrix needs one
            // row per posterior entry. Because the posteriors sum to 1, the single result column
            // is the posterior-weighted average of the rows. For example, posteriors [0.25, 0.75]
            // with rows [4, 8] and [8, 0] give [7, 2].
            var transposedMatrix = _talnomexBasedAcousticModelingDataProvider.GetRealEarCouplerDifferenceCandidateData()
                .TransposeThisAndMultiply(posteriorProbabilities.ToColumnMatrix());

            var aPosterioriRecdHa = transposedMatrix.Column(0);

            var rawModeledX = rawModeledRecdHAs.EnumerateRows();

            // Holds one error per raw modeled row, filled in row order through processedIndex.
            var errorArray = CreateVector.Dense<double>(rawModeledRecdHAs.RowCount);

            var processedIndex = 0;
            foreach (var rawModeledRecdHa in rawModeledX)
            {
                if (rawModeledRecdHa.Count != aPosterioriRecdHa.Count)
                {
                    throw new InvalidOperationException($"Vector length mismatch between candidate (length: {rawModeledRecdHa.Count}) and RECD a posteriori (length: {aPosterioriRecdHa.Count}).");
                }

                var recdDifference = rawModeledRecdHa - aPosterioriRecdHa;
                recdDifference.MapInplace(d => Math.Pow(d, 2.0), Zeros.AllowSkip);

                if (recdDifference.Count != _recdHaWeights.Count)
                {
                    throw new InvalidOperationException($"Vector length mismatch between distance from measured (length: {recdDifference.Count}) and RECD weights (length: {_recdHaWeights.Count}).");
                }

                // This dot product gives the weighted squared distance of this raw row from the
                // posterior average.
                var weightedRecdDifference = recdDifference * _recdHaWeights;

                errorArray[processedIndex] = weightedRecdDifference;
                processedIndex++;
            }


            errorArray.Minimum();
            // The position of the smallest weighted error becomes the candidate correction index.
            var minimizingIndex = errorArray.MinimumIndex();

            return minimizingIndex;
        }

        /// <summary>
        /// The argument holds the modeled coupler difference for the chosen index. It must have as
        /// many values as the current RECD read at the fitting formula position, or this method
        /// throws.
        /// </summary>
        private bool RecommendModelUpdateForCandidate(IList<double> candidateRealEarCouplerDifferenceHA)
        {
            var currentRecdHa = _acousticViewConversionService.GetRealEarCouplerDifferenceForHearingAid(
                    SpectrumDefinition.Broadband100,
                    _fittingConfigurationFeature.FittingFormula.Position)
                .Values.ToList();

            var currentElementCount = currentRecdHa.Count;
            var candidateElementCount = candidateRealEarCouplerDifferenceHA.Count;
            if (currentElementCount != candidateElementCount)
            {
                throw new InvalidOperationException($"Element count mismatch between current ({currentElementCount}) and candidate ({candidateElementCount}) RECD_HA.");
            }

            // Each band whose absolute difference exceeds 2.0 counts 1, otherwise 0, and that
            // indicator is multiplied by the band's weight and summed. Zip stops at the shorter
            // sequence, so bands past the last weight add nothing. For example, if only bands
            // whose weights total 0.25 deviate, the sum is 0.25, and an update is recommended
            // because 0.25 exceeds 0.2.
            var percentToolarge = currentRecdHa.Zip(candidateRealEarCouplerDifferenceHA, (x, y) => Math.Abs(x - y))
                .Select(v => v > AbsoluteDeviationThreshold ? 1.0 : 0.0)
                .Zip(_candidateRecdWeights, (x, y) => Math.Abs(x * y))
                .Sum();

            return percentToolarge > PercentAboveAbsoluteDeviationThreshold;
        }

        /// <summary>
        /// A missing other-side field or a style mismatch rules out joint processing. After that,
        /// non-RIC pairs need equal modeling vent positions and RIC pairs are checked by
        /// AreRicSidesSymmetric.
        /// </summary>
        private bool ProcessSidesTogether()
        {
            if (_otherSideAcousticOptionsFeature == null || _otherSideHearingAidConfiguration == null ||
                _hearingAidConfiguration.Style != _otherSideHearingAidConfiguration.Style)
            {
                return false;
            }

            return _hearingAidConfiguration.ShellCode != ShellCode.Ric
                ? _acousticOptionsFeature.ModelingVent.Position == _otherSideAcousticOptionsFeature.ModelingVent.Position
                : AreRicSidesSymmetric();
        }

        /// <summary>
        /// RIC sides must share earpiece and receiver type. Earbud earpieces then also need equal
        /// earbud positions; all other earpieces need equal modeling vent positions.
        /// </summary>
        private bool AreRicSidesSymmetric()
        {
            if (_acousticOptionsFeature.Earpiece.Position != _otherSideAcousticOptionsFeature.Earpiece.Position ||
                _acousticOptionsFeature.RicReceiverType.Position != _otherSideAcousticOptionsFeature.RicReceiverType.Position)
            {
                return false;
            }

            return _acousticOptionsFeature.Earpiece.Position == Earpiece.Earbud
                ? _acousticOptionsFeature.Earbud.Position == _otherSideAcousticOptionsFeature.Earbud.Position
                : _acousticOptionsFeature.ModelingVent.Position == _otherSideAcousticOptionsFeature.ModelingVent.Position;
        }

        /// <summary>
        /// The model version number for Section 3.2, currently hard coded as 0.
        /// </summary>
        private static int GetModelVersionNumber()
        {
            return 0;
        }

        /// <summary>
        /// The minimum of the measured feedback path was found to be a reasonable estimate of noise floor
        /// during initial development of the physiological algorithm. However, in practice it turned out not to work
        /// for all data sets. The current implementation is setting a smaller estimate (smaller standard deviation)
        /// by calculating the average of the first 3 elements.
        /// </summary>
        private static double EstimateNoiseFloor(Vector<double> measuredFeedbackPath)
        {
            // Take stops at the end of the vector, so a shorter path averages whatever it has, and
            // an empty path makes Average throw InvalidOperationException. For example, a path
            // starting -50, -52, -54 gives a floor of -52.
            return measuredFeedbackPath.Take((int)NoiseFloorRootMeanSquaredErrorEffectiveNObservations).Average();
        }

        #endregion
    }
}
