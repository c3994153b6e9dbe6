/*
 * Builds the same canceller setup as the GaltetoTD class, but for
 * FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity. The base gets the Galteto max
 * stable gain proxy, a noise-level accessor, the session type and 3000. The constructor then fills
 * the retry, read and processing strategy and adapter pairs, each typed to this parameter class.
 * The read adapter's receiver linearity slot gets zeros sized from the microphone linearity array
 * instead of a parameter field. Every other slot is wired as lambdas over the canceller and
 * PostFbcParameters, evaluated only when the strategies call them.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using CommonRetry = PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation.CommonRetry<PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters.FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>;



namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Variant of the GaltetoTD canceller for parameter sets with no receiver linearity field. Retry
    /// and processing match GaltetoTD. Only the receiver linearity slot of the read adapter differs.
    /// </summary>
    public class GaltetoTDFeedbackCancellerWithoutReceiverLinearity : CommonFeedbackCanceller<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity, Interfaces.IFBCInitAndMSGCalculation>
    {
        #region ctors
        /// <summary>
        /// noiseGenerationIncrement defaults to 5 and is used only to build
        /// GaltetoNoiseGeneratorLevelAccess. The retry and read adapters share that instance, so they
        /// agree on the current noise level.
        /// </summary>
        public GaltetoTDFeedbackCancellerWithoutReceiverLinearity(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5)
            : base(logger, moduleProcessor, new GaltetoMaxStableGainCalculationsProxy(), new GaltetoNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000)
        {
            // Retry is bound to FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity by
            // the alias above. Its adapter must use the same type parameter.
            Retry = new CommonRetry();
            // As in the GaltetoTD canceller, the first lambda forwards to ExecuteInternalAsync, so
            // the adapter can run execution again. SecondAttempt is exposed as a getter/setter
            // pair, so the adapter can both check and change the flag held on this canceller.
            // InitialParameters is captured once, at construction, unlike ParameterAccess and
            // Serializer, which are fetched per call.
            RetryAdapter = new RetryAdapter<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>(
                (isInitialEntryToExecute, cancellationToken) => ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken),
                () => ParameterAccess,
                () => Serializer,
                InitialParameters,
                () => SecondAttempt, x => SecondAttempt = x,
                NoiseGeneratorLevelAccess);

            ReadCalculationResult = new CommonReadCalculationResult();
            // Receiver linearity becomes a new all-zero double array as long as
            // CalMicrophoneLinearity, allocated again on every call. With 8 microphone linearity
            // values, the reader gets eight zeros, so both linearity inputs have equal length.
            // CalMicrophoneLinearity must be non-null when this lambda runs. All other slots match
            // the GaltetoTD canceller, including the _ram static filter reads and the empty () =>
            // 0 and null slots.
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
                () => new double[PostFbcParameters.CalMicrophoneLinearity.Length],
                () => PostFbcParameters.CalMicrophoneLinearity,
                () => NoiseGeneratorLevelAccess.NoiseGeneratorLevel,
                () => PostFbcParameters.FBCTwoTapFilterEnable
                );

            ProcessFeedbackCancellationResults = new CommonProcessFeedbackCancellationResults<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>();
            // The layout matches the GaltetoTD processing adapter slot for slot. The static
            // filters written here are CalFBCStaticFilter and CalDirFBCStaticFilter, not the _ram
            // fields the read adapter above returns. The MSG values for omni and directional, off
            // and on, all go back into PostFbcParameters through their setter lambdas.
            ProcessFeedbackCancellationResultsAdapter = new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersGaltetoTDWithoutReceiverLinearity>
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
