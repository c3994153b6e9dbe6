/*
 * Configures the shared feedback-cancellation flow for the Roxo device family with a reduced set
 * of strategies. The base class gets a Roxo max-stable-gain proxy and no noise-generator level
 * access, and the NoRetry strategy is used. The result processor writes to the _write copies of
 * the static filters in PostFbcParameters, and the reader takes them from the _read copies.
 * Resetting max-stable-gain parameters and calculating digital gain do nothing here, and clearing
 * static filters goes through a separate command.
 */
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Interfaces;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Parameters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Proxies;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Adapters;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation.Strategies.Implementation;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using FittingSessionType = PRINOZO.FCP.Protocols.SSI.Wired.Commands.FittingSessionType;

namespace PRINOZO.FCP.FirmwareServices.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Roxo
    /// </summary>
    public class RoxoFeedbackCanceller : CommonFeedbackCanceller<FeedbackCancellationParametersRoxo, IMaxStableGainCalculations>
    {
        /// <summary>
        /// This field is not assigned in this constructor, yet ResetStaticFiltersAsync calls
        /// through it, so it must be populated before that method runs.
        /// </summary>
        [NeedsDependency]
        private readonly IClearFeedbackCancellerResultsCommand _clearFbcCommand;

        /// <summary>
        /// Creates an instance of the <see cref="RoxoFeedbackCanceller"/> class.
        /// </summary>
        /// <param name="logger">The logger instance used to log messages during execution.</param>
        /// <param name="moduleProcessor">Used to run FCImplementation on the device</param>
        /// <param name="fittingSessionType">The fitting session that is currently in use.</param>
        public RoxoFeedbackCanceller(
            ICategorizedLogger logger,
            FeedbackCancellationModuleProcessor moduleProcessor,
            FittingSessionType fittingSessionType,
            double noiseGenerationIncrement = 5.0)
            : base(logger, moduleProcessor, new RoxoMaxStableGainCalculationsProxy(), null, fittingSessionType, 3000u)
        {
            // NoRetry is used, and no RetryAdapter is set in this constructor.
            Retry = new NoRetry<FeedbackCancellationParametersRoxo>();

            ProcessFeedbackCancellationResults = new RoxoProcessFeedbackCancellationResults<FeedbackCancellationParametersRoxo>();

            // The serializer, parameter access, legacy refresh and all MSG getter/setter slots are
            // null. Curve generation is called with a two-row array of the measured omni and
            // directional responses, plus the receiver linearity converted to an array. The
            // computed static filters are written to the _write properties, which are separate
            // from the _read properties the reader below uses.
            this.ProcessFeedbackCancellationResultsAdapter =
                new ProcessFeedbackCancellationResultsAdapter<FeedbackCancellationParametersRoxo>(
                    null,
                    null,
                    null,
                    a =>
                        Calculations.GenerateCurvesFiltersAndBulkDelay(
                            new[] { a.Inputs.MeasuredOmniResponse.AsArray(), a.Inputs.MeasuredDirResponse.AsArray() },
                            PostFbcParameters.CalReceiverLinearity.ToArray()),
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
                    () => PostFbcParameters.CalFBCStaticFilter_write,
                    x => PostFbcParameters.CalFBCStaticFilter_write = x,
                    () => PostFbcParameters.CalDirFBCStaticFilter_write,
                    x => PostFbcParameters.CalDirFBCStaticFilter_write = x,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);

            // Normalizations are fixed at 0 and no dual or JMA weights are read. The last argument
            // reads FBCReserved where Galteto reads the two-tap enable flag.
            this.ReadCalculationResult = new RoxoReadCalculationResult();

            // Both filters are read from their _read properties. The noise level is fixed at 0.0,
            // which matches the null noise-generator access passed to the base class.
            this.ReadCalculationResultAdapter =
                new ReadCalculationResultAdapter(
                    () => 0,
                    () => PostFbcParameters.CalFBCStaticFilter_read,
                    () => 0,
                    () => PostFbcParameters.CalDirFBCStaticFilter_read,
                    () => 0,
                    null,
                    null,
                    null,
                    () => 0.0,
                    null,
                    null,
                    null,
                    () => 0.0,
                    () => false,
                    () => PostFbcParameters.FBCReserved);
        }

        /// <summary>
        /// This returns a new, empty DigitalInstrumentValues at once without calling the device and
        /// ignores commitChanges. ResetStaticFiltersAsync also ignores commitChanges and only
        /// clears results through _clearFbcCommand, and CalculateDigitalGainAsync completes
        /// immediately.
        /// </summary>
        public override Task<DigitalInstrumentValues> ResetMaxStableGainParametersAsync(bool commitChanges = true) => Task.FromResult(new DigitalInstrumentValues());

        /// <inheritdoc />
        public override Task ResetStaticFiltersAsync(bool commitChanges = true) => _clearFbcCommand.ClearTalnomexResultsAsync();

        /// <inheritdoc />
        protected override Task CalculateDigitalGainAsync(IFBCDiagnosticData diagnostics) => Task.CompletedTask;
    }
}
