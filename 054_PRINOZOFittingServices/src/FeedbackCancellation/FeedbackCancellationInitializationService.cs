using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.EAModel.Inputs.Implementation;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.FeedbackCancellation;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization;
using PRINOZO.VirtualFitting.Services.AcousticModelOptimization.AcousticModelOptimizationV3;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.Fitting.Services.FeedbackCancellation
{
    /// <summary>
    /// The interface for the Feedback Cancellation Initialization Service API.
    /// </summary>
    public partial interface IFeedbackCancellationInitializationService
    {
        /// <summary>
        /// To check whether directional mic is present. <see cref="IFeedbackCancellationInitializationService.HasDirectionalMic"/>.
        /// </summary>
        bool HasDirectionalMic { get; }
        /// <summary>
        /// To check whether inward facing is present. <see cref="IFeedbackCancellationInitializationService.HasInwardFacingMic"/>.
        /// </summary>
        bool HasInwardFacingMic { get; }
        /// <summary>
        /// The state machine value used to select the correct Initialization path for a device.
        /// This supports devices that have not been initialized, are currently initializing, have failed initialization,
        /// or have successfully initialized. In case of retries, this property will be the latest status, and theoretically one of the values other than initialized.
        /// See also <see cref="FeedbackCancellerDiagnosticData"/> property. This provides more detail about outcome of the last FBC test.
        /// </summary>
        FeedbackCancellerInitializationState DeviceInitializationState { get; }
        /// <summary>
        /// See <see cref="FeedbackCancellerDiagnosticData"/>. Provides information about max stable gain curves and gain margins of each stage FBC test as well as number of attempts taken.
        /// If FBC is run on both sides, this property will ve random. It is advised to read the side of the PatientAudiogramData to figure out the max stable gain data on that side.
        /// Alternatively, call <see cref="IPotentialFeedbackBundle.GetUpdatedPotentialFeedbackInformationForFittingPreset(Side)"/> and use the returned user-defined fields
        /// (which are more in-tune with older data), passing to the side of the ear, whose diagnostic data you wish to know.
        /// </summary>
        FeedbackCancellerDiagnosticData FeedbackCancellerDiagnosticData { get; }

        /// <summary>
        /// Clears and resets the feedback cancellation output data on the device.
        /// </summary>
        /// <returns>A <see cref="Task"/> that is done once the data has been cleared and the device has been updated.</returns>
        Task ClearFeedbackCancellationSettingsAsync();

        /// <summary>
        /// Performs the steps needed to run Feedback Cancellation Initialization on this side.
        /// </summary>
        /// <param name="cancellationToken">The token used for cancellation.</param>
        /// <returns> A <see cref="Task"/> that is done once the feedback cancellation test and the subsequent steps are done.</returns>
        Task<FeedbackCancellationResult> InitializeFeedbackCancellerOnThisSideAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Performs the steps needed to run Feedback Cancellation Initialization on both sides.
        /// </summary>
        /// <param name="cancellationToken">The token used for cancellation.</param>
        /// <param name="otherSideFeedbackCancellationInitializationService">The side service capable of running Feedback
        /// Cancellation Initialization against the side which is not connected.</param>
        /// <returns> A <see cref="Tuple"/> that is done once the feedback cancellation tests and the subsequent steps are done.
        /// The tuple is of type <see cref="FeedbackCancellationResult"/> first for the the connected side and then for the other side.</returns>
        Task<(FeedbackCancellationResult thisSideResult, FeedbackCancellationResult otherSideResult)> InitializeFeedbackCancellerOnBothSidesAsync(CancellationToken cancellationToken, IFeedbackCancellationInitializationService otherSideFeedbackCancellationInitializationService);
        /// <summary>
        /// Auto-enables bulk delay parameter if deivce supports this and parameter is read and checked to be set not to false.
        /// If device does not support this parameter then considered as updated.
        /// </summary>
        /// <returns> A <see cref="Task"/> that is done once the feedback bulk delay is retrieveda and set as needed.</returns>
        Task SetFBCBulkDelayParameterIfNecessaryAsync();

        /// <summary>
        /// Auto-disables bulk delay parameter if deivce supports this and parameter is read and checked to be set not to false.
        /// </summary>
        /// <returns> A <see cref="Task"/> that is done once the feedback bulk delay is retrieveda and set as needed.</returns>
        Task DisableFBCBulkDelayParameterAsync();
    }


    /// <summary>
    /// The interface for the Feedback Cancellation Initialization internal Service API.
    /// </summary>
    public interface IInternalFeedbackCancellationService
    {
        /// <summary>
        /// The side argument defaults to None so that callers without a side still compile; the
        /// two-argument extension below relies on that default.
        /// </summary>
        Task<FeedbackCancellationResult> InitializeFeedbackCancellerInternalAsync(CancellationToken cancellationToken, bool treatAsRetry, Side side = Side.None);
    }

    /// <summary>
    /// Lets callers holding only the interface omit the side argument, which then falls back to
    /// Side.None.
    /// </summary>
    internal static class InternalFeedbackCancellationServiceExtensions
    {
        internal static Task<FeedbackCancellationResult> InitializeFeedbackCancellerInternalAsync(
            this IInternalFeedbackCancellationService iInternalFbcService, CancellationToken cancellationToken, bool treatAsRetry)
            => iInternalFbcService.InitializeFeedbackCancellerInternalAsync(cancellationToken, treatAsRetry);
    }

    /// <summary>
    /// Service for running Feedback Cancellation on a device.
    /// </summary>
    public class FeedbackCancellationInitializationService : IFeedbackCancellationInitializationService, IFittingService, IDependencyResolutionListener, IDisposable, IInternalFeedbackCancellationService
    {
        /// <summary>
        /// Static, so the running flag is shared by every instance and every side; one
        /// initialization anywhere blocks all others until it is cleared.
        /// </summary>
        private static int _isRunning;

        /// <summary>
        /// Please see <see cref="IFeedbackCancellationInitializationService.FeedbackCancellerDiagnosticData"/> for details on this property.
        /// </summary>
        public FeedbackCancellerDiagnosticData FeedbackCancellerDiagnosticData { get; private set; }
        /// <summary>
        /// Also static and shared across instances; both entry points reset it to zero in their
        /// finally blocks, so a value left over from an earlier run is never read.
        /// </summary>
        private static int _attemptCount;
        private readonly ICategorizedLogger _categorizedLogger;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly IFeedbackCanceller _feedbackCanceller;
        [NeedsDependency]
        private readonly IDigitalParameterAccess _parameterAccess;
        [NeedsDependency]
        private readonly IFeedbackCancellationInitializationSetter _feedbackCancellationFeature;
        [NeedsDependency]
        private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency]
        private readonly IModelSpectrumProvider _spectrumProvider;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        [NeedsDependency]
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        /// <summary>
        /// Optional; the inward facing microphone measurements are only forwarded when this service
        /// resolves.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IAcousticModelOptimizationV3Service _acousticModelOptimizationV3Service;
        /// <summary>
        /// Optional; ClearFeedbackCancellationSettingsAsync reaches it through null-conditionals
        /// and skips clearing measured data when it is absent.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMeasuredRealEarDataFeature _measuredRealEarDataFeature;

        /// <summary>
        /// Constructor for the <see cref="FeedbackCancellationInitializationService"/>.
        /// </summary>
        /// <param name="logger">The instance of <see cref="Logger"/> used to record logs.</param>
        public FeedbackCancellationInitializationService(Logger logger)
        {
            // Fails at construction when the logger is null rather than on the first log call.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        /// <summary>
        /// The state machine value used to select the correct Initialization path for a device.
        /// This supports devices that have not been initialized, are currently initializing, have failed initialization,
        /// or have successfully initialized.
        /// </summary>
        public FeedbackCancellerInitializationState DeviceInitializationState => _feedbackCancellationFeature.FeedbackCancellerInitializationState;

        /// <summary>
        /// Indicates whether the device has a directional microphone.
        /// </summary>
        public bool HasDirectionalMic => _hearingAidConfiguration.CircuitConfiguration.IsDirectional;

        /// <summary>
        /// Indicates whether the device has an inward facing microphone.
        /// </summary>
        public bool HasInwardFacingMic => _hearingAidConfiguration.CircuitConfiguration.HasInwardFacingMic;

        /// <summary>
        /// Auto-enables bulk delay parameter if deivce supports this and parameter is read and checked to be set not to false.
        /// If device does not support this parameter then considered as updated.
        /// </summary>
        /// <returns> A <see cref="Task"/> that is done once the feedback bulk delay is retrieveda and set as needed.</returns>
        public async Task SetFBCBulkDelayParameterIfNecessaryAsync()
        {
            // Returns false when the device is already initialized or the parameter is not
            // readable, so in those cases nothing is written.
            var shouldEnable = await ShouldFBCBulkDelayBeEnabledAsync(FbcAutoBulkDelayEnableParameterIdentifier).ConfigureAwait(false);
            if (shouldEnable)
            {
                // Only the children age group gets true; every other group writes false, which
                // also clears an earlier true.
                bool valueToSet = _patientInformationFeature.PatientAgeGroup == PatientAgeGroup.Children;
                await SetAutoBulkDelayEnableParameterAsync(valueToSet).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Disables bulk delay parameter.
        /// </summary>
        /// <returns>A <see cref="Task"/> that is done once the parameter has been written to the device.</returns>
        public async Task DisableFBCBulkDelayParameterAsync()
        {
            await SetAutoBulkDelayEnableParameterAsync(false).ConfigureAwait(false);
        }

        private async Task SetAutoBulkDelayEnableParameterAsync(bool valueToSet)
        {
            // Writes with mirroring, so with bilateral control enabled the other ear receives the
            // same value; the write only reaches the device on the commit below.
            _parameterAccess.WriteValues(new DigitalInstrumentValues { { FbcAutoBulkDelayEnableParameterIdentifier, valueToSet } }, MirroredParameterOption.MirrorToOtherSideIfBilateralControlEnabled, true);
            await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);
        }

        private async Task<bool> ShouldFBCBulkDelayBeEnabledAsync(ParameterIdentifier fbcAutoBulkDelayEnableIdentifier)
        {
            // If an instrument doesn't support setting of the FBC Auto Bulk Delay parameter then
            // treat it as if it has been set as expected.
            if (DeviceInitializationState == FeedbackCancellerInitializationState.Initialized)
            {
                // An initialized device keeps whatever delay setting it already has.
                return false;
            }
            // Starts as true so that an unsupported parameter makes the method return false and
            // nothing is written.
            bool fbcBulkDelayEnableNotExpectedValue = true; //Initialize with error value
            if (_parameterAccess.AvailableSimpleParameterNames.Contains(fbcAutoBulkDelayEnableIdentifier))
            {
                // The cast assumes the device reports this parameter as a bool; any other type
                // throws InvalidCastException.
                fbcBulkDelayEnableNotExpectedValue = (bool)(await _parameterAccess.ReadValuesAsync(new[] { fbcAutoBulkDelayEnableIdentifier }, true, true).ConfigureAwait(false))[fbcAutoBulkDelayEnableIdentifier];
            }

            // A device value of false yields true, so a write happens only while the parameter
            // currently reads false.
            return !fbcBulkDelayEnableNotExpectedValue;
        }

        /// <summary>
        /// Clears and resets the feedback cancellation output data on the device.
        /// </summary>
        /// <returns>A <see cref="Task"/> that is done once the data has been cleared and the device has been updated.</returns>
        public async Task ClearFeedbackCancellationSettingsAsync()
        {
            // The reset returns the default values, which feed the modeling input below; they are
            // committed to the device before any local state changes.
            var defaultMsgValues = await _feedbackCanceller.ResetAllFeedbackCancellationParameters(false, false).ConfigureAwait(false);
            await _parameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            var acouticModelOptimizationSubFeature = _measuredRealEarDataFeature?.AcousticModelOptimizationSubFeature;
            var supportedType = _measuredRealEarDataFeature?.SupportedAcousticModelOptimizationType;
            // Measured real ear data is cleared only when it is active and only for the Naive and
            // RefEarSAMO optimization types; other types keep their data.
            if (acouticModelOptimizationSubFeature?.IsMeasuredDataActive == true)
            {
                if (supportedType == AcousticModelOptimizationType.Naive ||
                    supportedType == AcousticModelOptimizationType.RefEarSAMO)
                {
                    // Runs after the commit, so a failed device write leaves the measured data
                    // untouched.
                    acouticModelOptimizationSubFeature.ClearAllMeasuredData();
                }
            }

            var identifierProvider = _feedbackCancellationFeature.FeedbackCancellationFeatureParameterIdentifierProvider;
            // The four main curves are read by indexer and throw KeyNotFoundException if the reset
            // omits them; the two high frequency curves are optional and become null when missing.
            var inputToModeling = new ModelInputFBCMaxStableGain()
            {
                DirOnMaxStableDigitalGainCurve = defaultMsgValues[identifierProvider.FbcMaxStableGainDirectionalOn] as IReadOnlyList<double>,
                DirOffMaxStableDigitalGainCurve = defaultMsgValues[identifierProvider.FbcMaxStableGainDirectionalOff] as IReadOnlyList<double>,
                OmniOnMaxStableDigitalGainCurve = defaultMsgValues[identifierProvider.FbcMaxStableGainOmniOn] as IReadOnlyList<double>,
                OmniOffMaxStableDigitalGainCurve = defaultMsgValues[identifierProvider.FbcMaxStableGainOmniOff] as IReadOnlyList<double>,
                DirOnHighFrequencyMaxStableDigitalGainCurve = defaultMsgValues.ContainsKey(identifierProvider.FbcMaxStableGainHighFrequencyDirectionalOn) ? defaultMsgValues[identifierProvider.FbcMaxStableGainHighFrequencyDirectionalOn] as IReadOnlyList<double> : null,
                DirOffHighFrequencyMaxStableDigitalGainCurve = defaultMsgValues.ContainsKey(identifierProvider.FbcMaxStableGainHighFrequencyDirectionalOff) ? defaultMsgValues[identifierProvider.FbcMaxStableGainHighFrequencyDirectionalOff] as IReadOnlyList<double> : null
            };
            // Order matters: the model input is replaced before the state becomes Uninitialized,
            // and gain margins are recalculated last from the default curves.
            _feedbackCancellationFeature.SetMaxStableGainModelInput(inputToModeling);
            _feedbackCancellationFeature.FeedbackCancellerInitializationState = FeedbackCancellerInitializationState.Uninitialized;
            _potentialFeedbackService.CalculateGainMarginImpactedSettingsForAllFittingPresets();
        }

        /// <summary>
        /// Performs the steps needed to run Feedback Cancellation Initialization on this side.
        /// </summary>
        /// <param name="cancellationToken">The token used for cancellation.</param>
        /// <returns> A <see cref="Task"/> that is done once the feedback cancellation test and the subsequent steps are done.</returns>
        public async Task<FeedbackCancellationResult> InitializeFeedbackCancellerOnThisSideAsync(CancellationToken cancellationToken)
        {
            // Reset before taking the run flag so that a leftover count cannot skip attempts; the
            // shared static counter is touched even if the flag check throws.
            _attemptCount = default;
            // Throws InvalidOperationException before the try block, so a rejected call never
            // reaches the finally and does not clear another caller's flag.
            EnsureThisIsTheOnlyThreadRunning();

            try
            {
                // At most two attempts; the second one is passed treatAsRetry = true.
                FeedbackCancellationResult result = default;
                // 2 attempts in case of a not-so-good fit and the output is within 1dB of the max.
                while (_attemptCount < 2)
                {
                    result = await SideInitializationTask(this, cancellationToken, _attemptCount > 0, _fittingConfigurationFeature.Side.Position.AsEnum()).ConfigureAwait(false);
                    // A cancelled run is not retried even though its result is unsuccessful.
                    if (result.Successful || cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    _attemptCount++;
                }

                // Guards against a null result from the internal path; the loop always runs at
                // least once, so this is not about skipping attempts.
                if (result == null)
                {
                    result = new FeedbackCancellationResult { Successful = false, Side = _fittingConfigurationFeature.Side.Position.AsEnum(), ExceptionDuringCancellationAttempt = new InvalidOperationException(FormattableString.Invariant($"Internal FBC result is null but retry count reached {_attemptCount}")) };
                }

                return result;
            }
            catch (Exception ex)
            {
                _categorizedLogger.Error(FormattableString.Invariant($@"{nameof(InitializeFeedbackCancellerOnThisSideAsync)}, Exception caught during FBC for {_fittingConfigurationFeature.Side.Position.AsEnum()}"), ex);
                // Rethrows after logging; the finally block still releases the run flag and the
                // counter.
                throw;
            }
            finally
            {
                _attemptCount = default;
                ClearIsRunningStatus();
            }
        }

        /// <summary>
        /// Please see <see cref="IInternalFeedbackCancellationService.InitializeFeedbackCancellerInternalAsync"/>.
        /// Avoid calling this method from anywhere but from an instance of <see cref="IFeedbackCancellationInitializationService"/>.
        /// This method is exclicitly added mainly to break / make the design complicity of this service simpler.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> containing <see cref="FeedbackCancellationResult"/>.
        /// </returns>
        async Task<FeedbackCancellationResult> IInternalFeedbackCancellationService.InitializeFeedbackCancellerInternalAsync(CancellationToken cancellationToken, bool treatAsRetry, Side side)
        {
            // The other-side service runs this on its own instance, so its own feature, parameters
            // and canceller apply to that ear.
            var feedbackCancellationResult = await _feedbackCanceller.ExecuteAsync(cancellationToken, treatAsRetry, HasDirectionalMic, HasInwardFacingMic, side).ConfigureAwait(false);
            // On cancellation nothing is stored and the raw result is returned, so the earlier
            // curves and state stay in place.
            if (!cancellationToken.IsCancellationRequested)
            {
                // Diagnostic data is refreshed on every completed attempt, including failed first
                // attempts that store no curves.
                FillFeedbackCancellerTrackingData(feedbackCancellationResult);
                var inputToModeling = new ModelInputFBCMaxStableGain()
                {
                    DirOffMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOffDirectionalCurve),
                    DirOnMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOnDirectionalCurve),
                    OmniOffMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOffOmniCurve),
                    OmniOnMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOnOmniCurve),
                    DirOffHighFrequencyMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOffHfDirectionalCurve),
                    DirOnHighFrequencyMaxStableDigitalGainCurve = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.FbcOnHfDirectionalCurve),
                };
                // If the hearingAidConfiguration has MSM, pass refence ear measurements to the acoustic model optimization service
                if (HasInwardFacingMic && _acousticModelOptimizationV3Service != null)
                {
                    // Either array may be null when the test did not report it; the values are
                    // forwarded as they are.
                    var scaledStimulusSignal = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.ScaledStimulusSignal);
                    var measuredMicResponse = GetFeedbackCancellerDiagnosticData(feedbackCancellationResult, FeedbackCancellationDiagnosticType.MeasuredInwardMicResponse);
                    _acousticModelOptimizationV3Service.SetInwardFacingMicMeasurements(measuredMicResponse, scaledStimulusSignal);
                }

                //When the treatAsRetry is true, we want to drop the ahead full on gain response curve, if the FBC isn't successful on the first attempt, so we can used the 120 point instead in the calculation.
                //It can only work this way because this method gets called if the FBC implementation was okay (no exceptions), but not all the tests passed.
                if (feedbackCancellationResult.Successful || treatAsRetry)
                {
                    // Despite its name, this holds the FbcOffOmni120PointCurve diagnostic.
                    var fbcOnOmniFirstAttempt120Points = GetFeedbackCancellerDiagnosticData(
                        feedbackCancellationResult,
                        FeedbackCancellationDiagnosticType.FbcOffOmni120PointCurve);

                    //  Now that we know we had talked to the device, mark FBC as initialized...
                    _feedbackCancellationFeature.SetMaxStableGainModelInput(inputToModeling);
                    _feedbackCancellationFeature.SetFbcOffOmni120PointSpectrum(fbcOnOmniFirstAttempt120Points);
                    // A failed retry still stores its curves but marks the state Failed; only a
                    // successful attempt sets Initialized.
                    _feedbackCancellationFeature.FeedbackCancellerInitializationState = feedbackCancellationResult.Successful ? FeedbackCancellerInitializationState.Initialized : FeedbackCancellerInitializationState.Failed;

                    // Recalculated after the curves and state are stored so every preset sees the
                    // new limits.
                    _potentialFeedbackService
                        .CalculateGainMarginImpactedSettingsForAllFittingPresets();
                }
            }

            return feedbackCancellationResult;
        }

        /// <summary>
        ///Performs the steps needed to run Feedback Cancellation Initialization or correction on both sides.
        /// </summary>
        /// <param name="cancellationToken">The token used for cancellation.</param>
        /// <param name="otherSideFeedbackCancellationInitializationService">The side service capable of running Feedback
        /// Cancellation Initialization against the side which is not connected.</param>
        /// <returns> A <see cref="Tuple"/> that is done once the feedback cancellation tests and the subsequent steps are done.
        /// The tuple is of type <see cref="FeedbackCancellationResult"/> first for this side and then for the other side.</returns>
        public async Task<(FeedbackCancellationResult thisSideResult, FeedbackCancellationResult otherSideResult)> InitializeFeedbackCancellerOnBothSidesAsync(CancellationToken cancellationToken, IFeedbackCancellationInitializationService otherSideFeedbackCancellationInitializationService)
        {
            // Checked before the run flag is taken, so a null argument leaves the flag untouched.
            otherSideFeedbackCancellationInitializationService.ThrowIfNull(nameof(otherSideFeedbackCancellationInitializationService));
            EnsureThisIsTheOnlyThreadRunning();

            try
            {
                // Both placeholders are replaced after the loop, so on return they come from the
                // last attempt.
                FeedbackCancellationResult[] fbcResults = new FeedbackCancellationResult[2];
                var thisSide = _fittingConfigurationFeature.Side.Position.AsEnum();
                var otherSide = thisSide.GetOtherSide();
                var thisResult = new FeedbackCancellationResult
                {
                    FBCDiagnosticData = null,
                    Successful = false,
                    Side = thisSide
                };
                var otherResult = new FeedbackCancellationResult
                {
                    FBCDiagnosticData = null,
                    Successful = false,
                    Side = otherSide
                };

                // Relies on _attemptCount being zero, which the finally blocks of both entry
                // points guarantee.
                while (_attemptCount < 2)
                {
                    // Both sides run concurrently and share one cancellation token; a retry is
                    // requested for both sides even if only one failed.
                    Task<FeedbackCancellationResult>[] tasks = new Task<FeedbackCancellationResult>[] {
                        SideInitializationTask(this,cancellationToken, _attemptCount > 0, thisSide),
                        SideInitializationTask(otherSideFeedbackCancellationInitializationService,cancellationToken, _attemptCount > 0, otherSide)};

                    try
                    {
                        // SideInitializationTask catches its own exceptions, so this catch only
                        // logs; if it fires, fbcResults keeps the previous attempt's array.
                        fbcResults = await Task.WhenAll(tasks).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _categorizedLogger.Debug("Exception thrown in wait loop of InitializeFeedbackCancellerOnBothSidesAsync.", ex);
                    }
                    // Only a success on both sides ends the loop early; with one side successful
                    // the retry still reruns both.
                    if (fbcResults.All(r => r.Successful)) break;
                    //cancelled or safety stop.
                    if (fbcResults.Any(r => r.Cancelled)) break;

                    // After the second failed round the loop ends and the last results are
                    // returned as they are.
                    Interlocked.Increment(ref _attemptCount);
                }

                thisResult = fbcResults[0];
                otherResult = fbcResults[1];

                // The tuple is ordered left first, then right, regardless of which side is
                // connected, despite the thisSide and otherSide names.
                return thisResult.Side == Side.Left ? (thisResult, otherResult) : (otherResult, thisResult);
            }
            finally
            {
                _attemptCount = default;
                ClearIsRunningStatus();
            }
        }

        private async Task<FeedbackCancellationResult> SideInitializationTask(
            IFeedbackCancellationInitializationService initializationService,
            CancellationToken cancellationToken,
            bool treatAsRetry,
            Side side = Side.None)
        {
            // Created up front so the catch block can fill it with the exception, side and failure
            // flag even if the internal call never returned.
            FeedbackCancellationResult result = new FeedbackCancellationResult();

            try
            {
                var internalService = initializationService as IInternalFeedbackCancellationService;

                // Throws when the service does not implement the internal interface; the catch
                // then turns this into an unsuccessful result instead of propagating it.
                internalService.ThrowIfNull(nameof(initializationService));
                result = await internalService.InitializeFeedbackCancellerInternalAsync(
                     cancellationToken,
                     treatAsRetry,
                     side).ConfigureAwait(false);
            }
            catch(Exception Ex)
            {
                result.ExceptionDuringCancellationAttempt = Ex;               
                result.Side = side;
                result.Successful = false;
            }
            return result;
        }

        #region IDependencyResolutionListener Implementation

        /// <summary>
        /// Handles the OnDependenciesResolved event after a FeedbackCancellationInitializationService object has been constructed and all dependencies are resolved.<see cref="IDependencyResolutionListener.OnDependenciesResolved"/>.
        /// </summary>
        public void OnDependenciesResolved()
        {
            // The handler is removed in Dispose; forwarding repeats each event with this service
            // as sender.
            _feedbackCanceller.ProgressChanged += OnFeedbackCancellerProgressChanged;
        }

        private void OnFeedbackCancellerProgressChanged(object sender, FeedbackCancellationProgressEventArgs args)
        {
            ProgressChanged?.Invoke(this, args);
        }

        #endregion

        #region IFeedbackCancellationInitializationServiceSignals Implementation

        /// <summary>
        /// Event published when Feedback Cancellation is taking place periodically at the end of which progress of the cancellation is proposted vis this event.
        /// </summary>
        public event EventHandler<FeedbackCancellationProgressEventArgs> ProgressChanged;
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Releases the resources associated with this <see cref="FeedbackCancellationInitializationService"/> object.<see cref="IDisposable.Dispose"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the unmanaged resources associated with this <see cref="FeedbackCancellationInitializationService"/> object and optionally releases
        /// the managed resources as well.
        /// </summary>
        /// <param name="disposing">A value indicating whether the method is being called from <see cref="IDisposable.Dispose"/> method.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _feedbackCanceller.ProgressChanged -= OnFeedbackCancellerProgressChanged;
            }
        }
        #endregion IDisposable implementation

        #region Internal Methods
        private void FillFeedbackCancellerTrackingData(FeedbackCancellationResult feedbackCancellationResult)
        {
            if (feedbackCancellationResult?.FBCDiagnosticData != null)
            {
                var diagnosticsData = feedbackCancellationResult.FBCDiagnosticData.Data;

                // Uses HAC coupler full-on gain with the flag false, together with the MECO
                // spectrum, as references for the diagnostic fill.
                var responseOnGain = _modelingResponseService.GetFullOnGainResponse(CouplerMode.Hac, false);
                var spectrumDefinition = _spectrumProvider.GetMECOSpectrumDefinition();

                var diagnosticData = new FeedbackCancellerDiagnosticData();
                diagnosticData.Fill(diagnosticsData, responseOnGain, spectrumDefinition);
                // Replaced only when diagnostic data exists, so a result without diagnostics keeps
                // the previous data.
                FeedbackCancellerDiagnosticData = diagnosticData;
            }
        }
        #endregion Internal Methods

        private static IReadOnlyList<double> GetFeedbackCancellerDiagnosticData(FeedbackCancellationResult result,
            FeedbackCancellationDiagnosticType feedbackCancellationDiagnosticType)
        {
            var diagnosticsData = result?.FBCDiagnosticData?.Data;
            if (diagnosticsData?.ContainsKey(feedbackCancellationDiagnosticType) == true)
            {
                // A value of another type becomes null through the as cast instead of throwing.
                return diagnosticsData[feedbackCancellationDiagnosticType] as IReadOnlyList<double>;
            }
            return null;
        }

        /// <summary>
        /// Parameter Identifier for Auto FBC Bulk Delay enable parameter
        /// </summary>
        internal static ParameterIdentifier FbcAutoBulkDelayEnableParameterIdentifier = new ParameterIdentifier("System", "FbcAutoBulkDelayEnable");

        private void EnsureThisIsTheOnlyThreadRunning()
        {
            // Atomic test-and-set; the second concurrent caller gets an exception instead of
            // waiting.
            if (Interlocked.CompareExchange(ref _isRunning, 1, 0) == 1)
            {
                throw new InvalidOperationException("Attempt to initialize Feedback Cancellation failed." +
                    " A feedback cancellation initialization is already running.");
            }
        }

        private void ClearIsRunningStatus()
        {
            // A plain write is enough to release the flag, because only the holder that set it
            // reaches this point through its finally block.
            _isRunning = 0;
        }
    }
}
