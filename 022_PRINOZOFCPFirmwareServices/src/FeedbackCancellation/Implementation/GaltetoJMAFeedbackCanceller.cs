/*
 * Configures the shared feedback-cancellation flow for the GaltetoJ/MA device family by plugging
 * family-specific strategies and adapters into CommonFeedbackCanceller. The base class receives a
 * Galteto max-stable-gain proxy and a noise-generator level access built from
 * noiseGenerationIncrement. The constructor then wires a retry strategy, a result reader and a
 * result processor. Each adapter gets getters and setters over this instance's state, chiefly
 * PostFbcParameters, so the base class can run the same steps against the GaltetoJ/MA parameter
 * names.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using FittingSessionType = PRINOZO.FCP.Protocols.SSI.Wired.Commands.FittingSessionType;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// GaltetoJ/MA
    /// </summary>
    public class GaltetoJMAFeedbackCanceller : CommonFeedbackCanceller<FeedbackCancellationParametersGaltetoJMA, IFBCInitAndMSGCalculation>
    {
        /// <summary>
        /// Creates an instance of the <see cref="GaltetoJMAFeedbackCanceller"/> class.
        /// </summary>
        /// <param name="logger">The logger instance used to log messages during execution.</param>
        /// <param name="moduleProcessor">The module processor used to run fitting commands on device</param>
        /// <param name="fittingSessionType">The fitting session that is currently in use.</param>
        /// <param name="noiseGenerationIncrement">Amount to ramp noise generation by if FBC algorithm fails.</param>
        public GaltetoJMAFeedbackCanceller(
            ICategorizedLogger logger,
            FeedbackCancellationModuleProcessor moduleProcessor,
            FittingSessionType fittingSessionType,
            double noiseGenerationIncrement = 5.0)
            : base(logger, moduleProcessor, new GaltetoMaxStableGainCalculationsProxy(), new GaltetoNoiseGeneratorLevelAccess(noiseGenerationIncrement), fittingSessionType, 3000u)
        {
            Retry = new CommonRetry<FeedbackCancellationParametersGaltetoJMA>();

            // The retry callback re-enters ExecuteInternalAsync with a flag saying whether this is
            // the initial entry, and SecondAttempt is read and written through the getter/setter
            // pair, so attempt state stays on this instance. ParameterAccess and Serializer are
            // passed as lambdas and read on each use. InitialParameters and
            // NoiseGeneratorLevelAccess are passed as values, so the adapter keeps whatever
            // objects those properties reference at this point in the constructor.
            this.RetryAdapter =
                new RetryAdapter<FeedbackCancellationParametersGaltetoJMA>(
                    retry: (isInitialEntryToExecute, cancellationToken) => ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken),
                    parameterAccess: () => ParameterAccess,
                    serializer: () => Serializer,
                    initialParameters: InitialParameters,
                    getSecondAttempt: () => SecondAttempt,
                    setSecondAttempt: x => SecondAttempt = x,
                    noiseGeneratorLevelAccess: NoiseGeneratorLevelAccess);

            ReadCalculationResult = new GaltetoJMAReadCalculationResult();

            // The omni and directional normalization and RAM filter values come from
            // PostFbcParameters. The remaining slots are fixed at zero, left null, or filled with
            // fresh 16-element arrays. The noise level is read live from
            // NoiseGeneratorLevelAccess, and the two-tap flag comes from InitialParameters.
            this.ReadCalculationResultAdapter =
                new ReadCalculationResultAdapter(
                    () => PostFbcParameters.CalFBCStaticFilterNormalization,
                    () => PostFbcParameters.CalFBCStaticFilter_ram,
                    () => PostFbcParameters.CalDirFBCStaticFilterNormalization,
                    () => PostFbcParameters.CalDirFBCStaticFilter_ram,
                    () => 0,
                    null,
                    null,
                    null,
                    () => 0.0,
                    null,
                    () => new double[16],
                    () => new double[16],
                    () => NoiseGeneratorLevelAccess.NoiseGeneratorLevel,
                    () => InitialParameters.FBCTwoTapFilterEnable);

            ProcessFeedbackCancellationResults = new GaltetoJMAProcessFeedbackCancellationResults<FeedbackCancellationParametersGaltetoJMA>();

            // Each getter/setter pair lets the processor read and write one PostFbcParameters
            // field: the initialization flags, the filter delay, the auto-delay enable, both
            // static filters and the four omni/directional on/off MSG values. Curve, filter and
            // bulk-delay generation is delegated to Calculations with the run's inputs.
            // PostFbcParameters itself is passed as a value, so the adapter holds the object
            // referenced at this moment.
            this.ProcessFeedbackCancellationResultsAdapter =
                new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersGaltetoJMA>(
                    () => Serializer,
                    () => ParameterAccess,
                    () => LegacyRefreshMemoryCommand,
                    a => Calculations.GenerateCurvesFiltersAndBulkDelay(a.Inputs),
                    null,
                    PostFbcParameters,
                    () => PostFbcParameters.FBCInitializationComplete,
                    x => PostFbcParameters.FBCInitializationComplete = x,
                    () => PostFbcParameters.CalFBCFilterDelay,
                    x => PostFbcParameters.CalFBCFilterDelay = x,
                    () => PostFbcParameters.FeedbackCancellerAutoDelayEnable,
                    x => PostFbcParameters.FeedbackCancellerAutoDelayEnable = x,
                    () => PostFbcParameters.FBCInitAttempted,
                    x => PostFbcParameters.FBCInitAttempted = x,
                    () => 0,
                    () => PostFbcParameters.CalFBCStaticFilter,
                    x => PostFbcParameters.CalFBCStaticFilter = x,
                    () => PostFbcParameters.CalDirFBCStaticFilter,
                    x => PostFbcParameters.CalDirFBCStaticFilter = x,
                    () => PostFbcParameters.FBCMSGOmniOff,
                    x => PostFbcParameters.FBCMSGOmniOff = x,
                    () => PostFbcParameters.FBCMSGOmniOn,
                    x => PostFbcParameters.FBCMSGOmniOn = x,
                    () => PostFbcParameters.FBCMSGDirOff,
                    x => PostFbcParameters.FBCMSGDirOff = x,
                    () => PostFbcParameters.FBCMSGDirOn,
                    x => PostFbcParameters.FBCMSGDirOn = x);

            // These assignments come after the ones above, so this reader and the adapter that
            // follows are what the instance holds when the constructor returns.
            this.ReadCalculationResult = new GaltetoJMAReadCalculationResult();

            // Unlike the earlier adapter, this one also reads the second directional normalization
            // and filter, the rear, front and omni JMA weights, and the weight shift. It takes the
            // two-tap enable flag from PostFbcParameters instead of InitialParameters.
            this.ReadCalculationResultAdapter =
                new ReadCalculationResultAdapter(
                    () => PostFbcParameters.CalFBCStaticFilterNormalization,
                    () => PostFbcParameters.CalFBCStaticFilter_ram,
                    () => PostFbcParameters.CalDirFBCStaticFilterNormalization,
                    () => PostFbcParameters.CalDirFBCStaticFilter_ram,
                    () => PostFbcParameters.CalDir2FBCStaticFilterNormalization,
                    () => PostFbcParameters.CalDir2FBCStaticFilter,
                    () => PostFbcParameters.JMA_Rear_Dipole_Weights,
                    () => PostFbcParameters.JMA_Front_Dipole_Weights,
                    () => PostFbcParameters.JMA_WeightShift,
                    () => PostFbcParameters.JMA_Omni_Weights,
                    null,
                    null,
                    () => NoiseGeneratorLevelAccess.NoiseGeneratorLevel,
                    () => PostFbcParameters.FBCTwoTapFilterEnable);
        }
    }
}
