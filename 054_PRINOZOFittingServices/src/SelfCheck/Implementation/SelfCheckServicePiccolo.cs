/*
 * Self-check service for devices reached over the Piccolo protocol. It runs or clears self-check
 * by sending an ExecFeatureV2 command, waits for the matching feature-completed notification, then
 * writes a timestamp and re-reads results from the device. A TaskCompletionSource, a request id
 * and a "running seen" flag are shared between the command path and two async event handlers, all
 * under one AsyncLock. Baselines are not supported. Microphone band thresholds are queued on
 * matrix change when the device and providers allow it, and the circuit status is forced to true
 * whenever results are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using Nito.AsyncEx;

namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    /// <summary>
    /// Persists its state through SelfCheckServiceEntityV2, wrapping the same result type.
    /// </summary>
    public class SelfCheckServicePiccolo<TSelfCheckDiagnosticResult> : SelfCheckServiceBase<TSelfCheckDiagnosticResult, SelfCheckServiceEntityV2<TSelfCheckDiagnosticResult>> where TSelfCheckDiagnosticResult : class, ISelfCheckDiagnosticResult, new()
    {
        /// <summary>
        /// Timestamp field written after each self-check run or clear, but only when the device
        /// parameter set contains it.
        /// </summary>
        private readonly ParameterIdentifier _selfCheckTimeStampParameter = new ParameterIdentifier("SelfCheck", "SelfCheckTimeStamp");

        /// <summary>
        /// Non-null only while ClearSelfCheckResults is in progress; both event handlers treat null
        /// as "nothing in flight" and ignore the event.
        /// </summary>
        private TaskCompletionSource<object> _selfCheckRunningTaskSource;

        /// <summary>
        /// Request id returned by the exec command; completion notifications carrying any other id
        /// are ignored.
        /// </summary>
        private int? _requestId;
        /// <summary>
        /// Set when a status notification reports a feature in progress. A completion counts only
        /// after this has been seen, and it is reset at the start of each run.
        /// </summary>
        private bool _selfCheckIsRunningNotificationReceived;

        /// <summary>
        /// Timestamp written when results are cleared, instead of the current time.
        /// </summary>
        private readonly DateTimeOffset _defaultSelfCheckDateTime = new DateTimeOffset(new DateTime(2000, 01, 01), TimeSpan.Zero);

        /// <summary>
        /// An AsyncLock is used because the guarded sections await device calls, and a C# lock
        /// block cannot contain an await.
        /// </summary>
        private readonly AsyncLock _classFieldLock = new AsyncLock();
        private readonly TimeSpan _maxTimeToWaitWhileNoiseGenerating;

        // if a V2+ device supports UpdateSelfCheckBaselineMicBandThresholds then this will be true
        private readonly bool _supportsUpdateOfSelfCheckBaselineMicBandThresholds;

        /// <summary>
        /// Optional; when null, UpdateSelfCheckBaselineMicThresholds writes nothing.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;

        [NeedsDependency(Required = false)]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        public SelfCheckServicePiccolo(Logger logger, ISelfCheckMemoryFieldsProvider selfCheckMemoryFieldsProvider, TimeSpan maxTimeToWaitWhileNoiseGenerating, bool supportsUpdateOfSelfCheckBaselineMicBandThresholds)
            : base(logger, selfCheckMemoryFieldsProvider)
        {
            _maxTimeToWaitWhileNoiseGenerating = maxTimeToWaitWhileNoiseGenerating;
            _supportsUpdateOfSelfCheckBaselineMicBandThresholds = supportsUpdateOfSelfCheckBaselineMicBandThresholds;
        }

        protected override void OnDependenciesResolvedForSubClasses()
        {
            base.OnDependenciesResolvedForSubClasses();
        }

        protected override void UpdateSelfCheckBaselineMicThresholds(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            // Skipped offline, without a threshold provider, or on devices without threshold-update support.
            if (DigitalParameterAccess != null && _supportsUpdateOfSelfCheckBaselineMicBandThresholds && _matrixDefiningParameterValuesProvider != null)
            {
                // All available thresholds go into one batch, and a null or empty list for either
                // microphone is left out of it.
                DigitalInstrumentValues dps = new DigitalInstrumentValues();
                var frontMicBand1Threshold =
                    _matrixDefiningParameterValuesProvider.GetSelfCheckBaselineFrontMicBandThresholdParameterValues(
                        newHearingAidConfiguration, _firmwareConfigurationVersion);
                if ((frontMicBand1Threshold != null) && frontMicBand1Threshold.Any())
                {
                    var frontMicBand1Id = new ParameterIdentifier(SelfCheckMemoryFieldsProvider.SelfCheckBaselineFrontMicBand1Thresh.Context,
                        SelfCheckMemoryFieldsProvider.SelfCheckBaselineFrontMicBand1Thresh.Name);
                    dps.Add(frontMicBand1Id, frontMicBand1Threshold);
                }
                var rearMicBand1Threshold =
                    _matrixDefiningParameterValuesProvider.GetSelfCheckBaselineRearMicBandThresholdParameterValues(
                        newHearingAidConfiguration, _firmwareConfigurationVersion);
                if ((rearMicBand1Threshold != null) && rearMicBand1Threshold.Any())
                {
                    var rearMicBand1Id = new ParameterIdentifier(SelfCheckMemoryFieldsProvider.SelfCheckBaselineRearMicBand1Thresh.Context,
                        SelfCheckMemoryFieldsProvider.SelfCheckBaselineRearMicBand1Thresh.Name);
                    dps.Add(rearMicBand1Id, rearMicBand1Threshold);
                }
                // The write is only queued here, unlike WriteSelfCheckTimeStampAsync, which
                // commits right away.
                DigitalParameterAccess.WriteValues(dps, MirroredParameterOption.Queue, true);
            }
        }

        /// <summary>
        /// Because this is false, InitializeAsync skips the baseline read and IsBaselineAttempted
        /// and IsBaselineCaptured keep their true defaults, so results are always read.
        /// </summary>
        public override bool IsBaselineSupported => false;

        /// <summary>
        /// Returns false in simulation or before any live results exist. Otherwise it returns true
        /// when one microphone grades Bad while the other grades acceptable.
        /// </summary>
        public override bool IsMicrophoneInSafeMode
        {
            get
            {
                if (!IsLiveAid || ResultsFromLiveAid == null)
                {
                    return false;
                }

                SelfCheckGrade rearMicGrade = ResultsFromLiveAid.RearMicrophonePercentGood.FromPercent();
                SelfCheckGrade fontMicGrade = ResultsFromLiveAid.FrontMicrophonePercentGood.FromPercent();

                return ((rearMicGrade == SelfCheckGrade.Bad) && fontMicGrade.IsAcceptable()) ||
                       (fontMicGrade == SelfCheckGrade.Bad && rearMicGrade.IsAcceptable());
            }
        }

        /// <summary>
        /// The simulation check comes first, so simulation gets InvalidOperationException rather
        /// than NotSupportedException.
        /// </summary>
        public override Task RecordDiagnosticBaselineAsync()
        {
            ThrowIfSimulated();

            throw new NotSupportedException("This device doesn't support calculating baseline for self check.");
        }

        /// <summary>
        /// A null timestamp makes ClearSelfCheckResults write the current UTC time after the run.
        /// </summary>
        public override async Task PerformDiagnosticsAsync()
        {
            ThrowIfSimulated();

            await ClearSelfCheckResults((int)SelfCheckType.Full, null)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Default for simulation: all checks pass with zero user runs. It is always a
        /// SelfCheckDiagnosticResultEntityV2, whatever TSelfCheckDiagnosticResult is.
        /// </summary>
        protected override ISelfCheckDiagnosticResult GetSimulationDefaultSelfCheckResult()
        {
            return new SelfCheckDiagnosticResultEntityV2
            {
                IsDiagnosticSuccessful = true,
                IsCircuitGood = true,
                ReceiverPercentGood = 100,
                FrontMicrophonePercentGood = 100,
                RearMicrophonePercentGood = 100,
                NumberOfUserRuns = 0,
                HeartRateSensorStatusAttempted = true,
                IsHeartRateSensorSuccess = true,
            };
        }

        /// <summary>
        /// The two reset flags are ORed into one feature argument, so a single command resets both
        /// the results and the timestamp.
        /// </summary>
        protected override async Task ClearTestDataInternalAsync()
        {
            // clear all of the self check data
            await ClearSelfCheckResults((int)SelfCheckType.ResetDiagResults | (int)SelfCheckType.ResetTimeDateStamp, _defaultSelfCheckDateTime)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the feature command, waits for its completion, writes the timestamp, and always
        /// ends by re-reading results. featureArgument is cast to a byte, so only its low eight
        /// bits reach the device.
        /// </summary>
        private async Task ClearSelfCheckResults(int featureArgument, DateTimeOffset? dateTimeOffset)
        {
            IPiccoloProtocol piccoloProtocol = (IPiccoloProtocol)HearingAidControllerData.FirmwareControl.Protocol;
            var selfDiagnosticComandsV2 = piccoloProtocol.Services.Programming.Device.UserInterface.ExecFeatureV2;
            IUserInterfaceEventsManager uiEvents = piccoloProtocol.SubscriptionManager.UserInterface;
            try
            {
                TaskCompletionSource<object> selfCheckRunningTask;
                using (await _classFieldLock.LockAsync().ConfigureAwait(false))
                {
                    // If a source already exists, this call awaits the same one as the call that
                    // created it.
                    selfCheckRunningTask = _selfCheckRunningTaskSource ??
                        (_selfCheckRunningTaskSource = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously));

                    // Reset so that an in-progress status from an earlier run cannot satisfy this
                    // one.
                    _selfCheckIsRunningNotificationReceived = false;

                    // Subscribe before making the request to avoid potential race condition
                    uiEvents.StatusChanged.StatusChangedReceived += StatusChangedOnPiccoloEventReceived;
                    uiEvents.FeatureCompleted.FeatureCompletedReceived += FeatureCompletedOnPiccoloEventReceived;
                    await uiEvents.SubscribeManyAsync( statusChanged: true, featureCompleted: true).ConfigureAwait(false);


                    // Checked after subscribing, so the exception still passes through the finally
                    // block, which unsubscribes and refreshes.
                    if (selfDiagnosticComandsV2?.IsSupported != true)
                    {
                        throw new PlatformNotSupportedException($"We've discontinued IP15 and prior. {nameof(selfDiagnosticComandsV2)} should not be null.");
                    }
                    var responseV2 = await selfDiagnosticComandsV2.ExecFeatureAsync(UiExecFeatureV2Flags.Compress | UiExecFeatureV2Flags.RequestAllStatusChanges | UiExecFeatureV2Flags.RequestFeatureComplete,
                                                                    FeatureIds.Selfcheck,
                                                                    (byte)featureArgument).ConfigureAwait(false);
                    // The id is stored while the lock is still held, so the completion handler,
                    // which takes the same lock, cannot check a notification before the id is set.
                    _requestId = (int)responseV2.RequestId;
                }

                // Awaited outside the lock because the handlers need the lock to complete the
                // task; waiting inside it would block them until the timeout.
                await selfCheckRunningTask.Task.WithTimeout(_maxTimeToWaitWhileNoiseGenerating).ConfigureAwait(false);

                // Reached only after a successful completion, so a failed or timed-out run writes
                // no timestamp.
                await WriteSelfCheckTimeStampAsync(dateTimeOffset ?? DateTimeOffset.UtcNow).ConfigureAwait(false);
            }
            finally
            {
                // Handlers are detached and the shared state cleared under the lock, so late
                // notifications are ignored. An unsubscribe failure is logged and rethrown, which
                // skips the final refresh.
                uiEvents.StatusChanged.StatusChangedReceived -= StatusChangedOnPiccoloEventReceived;
                uiEvents.FeatureCompleted.FeatureCompletedReceived -= FeatureCompletedOnPiccoloEventReceived;

                using (await _classFieldLock.LockAsync().ConfigureAwait(false))
                {
                    _selfCheckRunningTaskSource = null;
                    _requestId = null;
                }

                try
                {
                    await uiEvents.UnsubscribeManyAsync(statusChanged: true, featureCompleted: true).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Logger.Warn("Exception occurred when unsubscribing from UI Events (StatusChanged, FeatureCompleted)", e);
                    throw;
                }

                // Results are re-read even when the run failed or timed out.
                await RefreshDiagnosticResultsFromAidAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only records that the device reported a feature in progress, and only while an operation
        /// is in flight.
        /// </summary>
        private async void StatusChangedOnPiccoloEventReceived(object sender, IUiStatusChangedV1Notification e)
        {
            using (await _classFieldLock.LockAsync().ConfigureAwait(false))
            {
                if (_selfCheckRunningTaskSource == null)
                {
                    return;
                }

                if (e.FeatureInProgress)
                {
                    _selfCheckIsRunningNotificationReceived = true;
                }
            }
        }

        /// <summary>
        /// Completes the wait only when a running status was seen and the request id matches. A
        /// non-success code faults the task, so the awaiting call throws InvalidOperationException,
        /// and the TrySet calls make repeated notifications harmless.
        /// </summary>
        private async void FeatureCompletedOnPiccoloEventReceived(object sender, IUiFeatureCompletedV1Notification e)
        {
            using (await _classFieldLock.LockAsync().ConfigureAwait(false))
            {
                if (_selfCheckRunningTaskSource == null)
                {
                    return;
                }

                if (_selfCheckIsRunningNotificationReceived && _requestId.HasValue && e.RequestId == _requestId.Value)
                {
                    if (e.ReturnCode == UiEventReturnCodes.Success)
                    {
                        _selfCheckRunningTaskSource.TrySetResult(true);
                    }
                    else
                    {
                        _selfCheckRunningTaskSource.TrySetException(
                            new InvalidOperationException(
                                $"Self check operation was failed with {e.ReturnCode} error code."));
                    }
                }
            }
        }

        /// <summary>
        /// Skipped when the parameter is absent or there is no live access; otherwise it is written
        /// and committed at once.
        /// </summary>
        private async Task WriteSelfCheckTimeStampAsync(DateTimeOffset newTimeStamp)
        {
            if (DigitalParameterAccess?.Contains(_selfCheckTimeStampParameter) == true)
            {
                DigitalParameterAccess.WriteValues(
                    new DigitalInstrumentValues { [_selfCheckTimeStampParameter] = newTimeStamp }, MirroredParameterOption.Queue, true);

                await DigitalParameterAccess.CommitWritesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Whenever the circuit status was read, its value is replaced with true before
        /// deserialization, so the result built from it always reports success.
        /// </summary>
        protected override void OverrideParametersReadFromAid(DigitalInstrumentValues parameterData)
        {
            if (parameterData.Contains(SelfCheckMemoryFieldsProvider.SelfCheckCircuitSuccessStatus))
            {
                parameterData[SelfCheckMemoryFieldsProvider.SelfCheckCircuitSuccessStatus] = true;
            }
        }
    }
}
