/*
 * Configures the Tesla feedback canceller by binding the shared retry strategy to this instance
 * through an adapter, leaving the rest of its setup to TeslaFeedbackCancellerBase.
 * ParameterAccess, Serializer and SecondAttempt are read and set through lambdas when the retry
 * runs.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    public class TeslaFeedbackCanceller : TeslaFeedbackCancellerBase<FeedbackCancellationParametersTesla>
    {
        public TeslaFeedbackCanceller(ICategorizedLogger logger, FeedbackCancellationModuleProcessor moduleProcessor, FittingSessionType fittingSessionType, double noiseGenerationIncrement = 5) 
                                      : base(logger, moduleProcessor, fittingSessionType, noiseGenerationIncrement)
        {
            //Derived classes need to fill this in to set up the adapters below with the correct delegates
            Retry = new CommonRetry<FeedbackCancellationParametersTesla>();
            // The execute delegate returns the task from ExecuteInternalAsync directly, with no
            // async wrapper or ConfigureAwait, unlike the GaltetoZ version. InitialParameters and
            // NoiseGeneratorLevelAccess are taken as they stand once the base constructor has run.
            RetryAdapter = new RetryAdapter<FeedbackCancellationParametersTesla>((isInitialEntryToExecute, cancellationToken) => ExecuteInternalAsync(isInitialEntryToExecute, cancellationToken),
                                                () => ParameterAccess,
                                                () => Serializer,
                                                InitialParameters,
                                                () => SecondAttempt,
                                                (x) => SecondAttempt = x,
                                                NoiseGeneratorLevelAccess);
        }
    }
}
