/*
 * Configures the GaltetoXf canceller on CommonFeedbackCanceller with the same base arguments as
 * the TD cancellers. It fills the read, retry and processing strategy and adapter pairs, in that
 * order. Results are read from the CalFBCInit static filter fields, while processing writes
 * CalFBCStaticFilter and CalDirFBCStaticFilter. Apart from the null slots, only InitialParameters,
 * PostFbcParameters and NoiseGeneratorLevelAccess are passed as values at construction. Every
 * other field access is deferred through a lambda to the moment a strategy uses it.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using CommonRetry = PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation.CommonRetry<PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters.FeedbackCancellationParametersGaltetoXf>;


namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Feedback canceller for the GaltetoXf variant. It wires the shared retry, read and processing
    /// strategies to FeedbackCancellationParametersGaltetoXf. Unlike the TD variants, it reads the
    /// init static filter fields when collecting results.
    /// </summary>
    public class GaltetoXfFeedbackCanceller : CommonFeedbackCanceller<FeedbackCancellationParametersGaltetoXf, Interfaces.IFBCInitAndMSGCalculation>
    {
        #region ctors
        /// <summary>
        /// noiseGenerationIncrement, 5 by default, configures the single
        /// GaltetoNoiseGeneratorLevelAccess shared by the retry and read adapters.
        /// </summary>
        public GaltetoXfFeedbackCanceller(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5)
            : base(logger, moduleProcessor, new GaltetoMaxStableGainCalculationsProxy(), new GaltetoNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000)
        {
            ReadCalculationResult = new CommonReadCalculationResult();
            // Both the normalization and the filter, for omni and directional, come from the Init
            // fields rather than the _ram fields the TD cancellers read. Receiver and microphone
            // linearity, two-tap enable and the noise level are read at call time. The () => 0 and
            // null slots stay empty, as in the TD cancellers.
            ReadCalculationResultAdapter = new ReadCalculationResultAdapter
                (
                () => PostFbcParameters.CalFBCInitStaticFilterNormalization,
                () => PostFbcParameters.CalFBCInitStaticFilter,
                () => PostFbcParameters.CalDirFBCInitStaticFilterNormalization,
                () => PostFbcParameters.CalDirFBCInitStaticFilter,
                () => 0,
                null,
                null,
                null,
                () => 0,
                null,
                () => PostFbcParameters.CalReceiverLinearity,
                () => PostFbcParameters.CalMicrophoneLinearity,
                () => NoiseGeneratorLevelAccess.NoiseGeneratorLevel,
                () => PostFbcParameters.FBCTwoTapFilterEnable
                );

            Retry = new CommonRetry();
            // ExecuteInternalAsync is forwarded with isInitialEntryToExecute and the cancellation
            // token. ParameterAccess and Serializer are fetched per call, so the adapter uses
            // whatever the canceller holds at that time rather than at construction. SecondAttempt
            // is both read and written through its lambda pair.
            RetryAdapter = new RetryAdapter<FeedbackCancellationParametersGaltetoXf>(
                (isInitialEntryToExecute, cancellationToken) => ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken),
                () => ParameterAccess,
                () => Serializer,
                InitialParameters,
                () => SecondAttempt, x => SecondAttempt = x,
                NoiseGeneratorLevelAccess);

            ProcessFeedbackCancellationResults = new CommonProcessFeedbackCancellationResults<FeedbackCancellationParametersGaltetoXf>();
            // Same slot layout as the TD cancellers. Only a.Inputs goes to
            // GenerateCurvesFiltersAndBulkDelay. The init flags, filter delay, auto-delay switch,
            // static filters and four MSG values are written to PostFbcParameters through setter
            // lambdas. The static filters written are CalFBCStaticFilter and
            // CalDirFBCStaticFilter, separate fields from the Init ones the read adapter above
            // returns.
            ProcessFeedbackCancellationResultsAdapter = new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersGaltetoXf>
                (
                () => Serializer,
                () => ParameterAccess,
                () => LegacyRefreshMemoryCommand,
                a => Calculations.GenerateCurvesFiltersAndBulkDelay(a.Inputs),
                null,
                PostFbcParameters,
                () => PostFbcParameters.FBCInitializationComplete, x => PostFbcParameters.FBCInitializationComplete = x,
                () => PostFbcParameters.CalFBCFilterDelay, x => PostFbcParameters.CalFBCFilterDelay = x,
                () => PostFbcParameters.FeedbackCancellerAutoDelayEnable, x => PostFbcParameters.FeedbackCancellerAutoDelayEnable = x,
                () => PostFbcParameters.FBCInitAttempted, x => PostFbcParameters.FBCInitAttempted = x,
                () => 0,
                () => PostFbcParameters.CalFBCStaticFilter, x => PostFbcParameters.CalFBCStaticFilter = x,
                () => PostFbcParameters.CalDirFBCStaticFilter, x => PostFbcParameters.CalDirFBCStaticFilter = x,
                () => PostFbcParameters.FBCMSGOmniOff, x => PostFbcParameters.FBCMSGOmniOff = x,
                () => PostFbcParameters.FBCMSGOmniOn, x => PostFbcParameters.FBCMSGOmniOn = x,
                () => PostFbcParameters.FBCMSGDirOff, x => PostFbcParameters.FBCMSGDirOff = x,
                () => PostFbcParameters.FBCMSGDirOn, x => PostFbcParameters.FBCMSGDirOn = x
                );
        }
        #endregion
    }
}
