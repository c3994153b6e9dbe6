/*
 * Sets up a feedback canceller for FeedbackCancellationParametersGaltetoTD. It passes a Galteto
 * max stable gain proxy, a noise-level accessor, the session type and 3000 to
 * CommonFeedbackCanceller, then fills three strategy and adapter pairs: retry, result reading and
 * result processing. The adapters mostly get lambdas instead of values, so each field of the
 * canceller or of PostFbcParameters is read or written when a strategy calls it, not when the
 * constructor runs. The processing adapter runs Calculations.GenerateCurvesFiltersAndBulkDelay and
 * stores what comes back in PostFbcParameters through setter lambdas.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using CommonRetry = PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation.CommonRetry<PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters.FeedbackCancellationParametersGaltetoTD>;



namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Feedback canceller for the GaltetoTD variant. It wires the shared retry, result-reading and
    /// result-processing strategies to FeedbackCancellationParametersGaltetoTD through adapters, so
    /// the common steps never touch the parameter type directly.
    /// </summary>
    public class GaltetoTDFeedbackCanceller : CommonFeedbackCanceller<FeedbackCancellationParametersGaltetoTD, Interfaces.IFBCInitAndMSGCalculation>
    {
        #region ctors
        /// <summary>
        /// noiseGenerationIncrement goes unchanged into GaltetoNoiseGeneratorLevelAccess. The same
        /// instance is later handed to the retry adapter and read by the result-reading adapter, so
        /// every step sees one noise level.
        /// </summary>
        public GaltetoTDFeedbackCanceller(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5)
            : base(logger, moduleProcessor, new GaltetoMaxStableGainCalculationsProxy(), new GaltetoNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000)
        {
            // The alias at the top binds this CommonRetry to
            // FeedbackCancellationParametersGaltetoTD, the same type argument as the adapter built
            // next.
            Retry = new CommonRetry();
            // ExecuteInternalAsync is wrapped so the adapter can start execution again, with
            // isInitialEntryToExecute and the cancellation token passed through unchanged.
            // InitialParameters and NoiseGeneratorLevelAccess are evaluated once, here.
            // ParameterAccess, Serializer and the SecondAttempt getter/setter pair are read or
            // written each time the adapter calls them.
            RetryAdapter = new RetryAdapter<FeedbackCancellationParametersGaltetoTD>(
                (isInitialEntryToExecute, cancellationToken) => ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken),
                () => ParameterAccess,
                () => Serializer,
                InitialParameters,
                () => SecondAttempt, x => SecondAttempt = x,
                NoiseGeneratorLevelAccess);

            ReadCalculationResult = new CommonReadCalculationResult();
            // The static filters and their normalizations are read from the _ram fields, while the
            // processing adapter below writes CalFBCStaticFilter and CalDirFBCStaticFilter. The
            // slots given () => 0 or null carry nothing for this variant. The noise level is read
            // through the accessor instance given to the retry adapter, so each read sees the
            // level current at that moment.
            ReadCalculationResultAdapter = new ReadCalculationResultAdapter
                (
                () => PostFbcParameters.CalFBCStaticFilterNormalization,
                () => PostFbcParameters.CalFBCStaticFilter_ram,
                () => PostFbcParameters.CalDirFBCStaticFilterNormalization,
                () => PostFbcParameters.CalDirFBCStaticFilter_ram,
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

            ProcessFeedbackCancellationResults = new CommonProcessFeedbackCancellationResults<FeedbackCancellationParametersGaltetoTD>();
            // Only a.Inputs is handed to Calculations.GenerateCurvesFiltersAndBulkDelay.
            // PostFbcParameters is passed both as the object itself and through lambdas. The
            // getter/setter pairs let the common processor update the init flags, filter delay,
            // auto-delay switch, both static filters and the four MSG values (omni and
            // directional, off and on) in that object. One slot is a constant () => 0 with no
            // setter.
            ProcessFeedbackCancellationResultsAdapter = new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersGaltetoTD>
                (
                () =>  Serializer,
                () =>  ParameterAccess,
                () =>  LegacyRefreshMemoryCommand,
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
