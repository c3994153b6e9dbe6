/*
 * Holds hearing-aid self-check diagnostic results and picks one of three sources for them: values
 * read from a live device, values restored by Deserialize, or a simulation default built on first
 * use. The service is live only when DigitalParameterAccess was injected. In that case
 * OnDependenciesResolved fetches the serializer factory, and InitializeAsync then reads baseline
 * status (when supported) before reading diagnostic results. The _isDataRetrievedFromSerialization
 * flag is shared state: Deserialize sets it, and each live baseline read, refresh or clear resets
 * it. Subclasses supply running diagnostics, clearing, baseline support, threshold updates and
 * optional overrides of raw values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    /// <summary>
    /// TSelfCheckServiceEntity is the persisted shape pairing the baseline flags with one result.
    /// Both type arguments need parameterless constructors because this class creates them with
    /// new().
    /// </summary>
    public abstract class SelfCheckServiceBase<TSelfCheckDiagnosticResult, TSelfCheckServiceEntity> : ISelfCheckService
        where TSelfCheckDiagnosticResult : class, ISelfCheckDiagnosticResult, new()
        where TSelfCheckServiceEntity : class, ISelfCheckServiceEntity<TSelfCheckDiagnosticResult>, new()
    {
        /// <summary>
        /// Optional, so it may be null. It is used only in live mode, to reach FirmwareControl for
        /// the serializer factory.
        /// </summary>
        [NeedsDependency(Required = false)]
        protected HearingAidControllerCreationData HearingAidControllerData;

        /// <summary>
        /// Its presence alone decides live versus simulation mode through IsLiveAid, so null means
        /// every firmware operation guarded by ThrowIfSimulated throws.
        /// </summary>
        [NeedsDependency(Required = false)]
        protected IDigitalParameterAccess DigitalParameterAccess;

        /// <summary>
        /// Result restored by Deserialize; SelfCheckDiagnosticResult returns it only while
        /// _isDataRetrievedFromSerialization is true and no device is live.
        /// </summary>
        private TSelfCheckDiagnosticResult _deserializedResults;
        private ParameterSerializerFactory _serializerFactory;
        private IDynamicParameterSerializer _serializer;

        /// <summary>
        /// Built from the subclass override on first read rather than in the constructor, so the
        /// abstract call does not run before the subclass constructor has finished.
        /// </summary>
        private readonly Lazy<ISelfCheckDiagnosticResult> _simulationDefaultSelfCheckResult;
        private bool _isDataRetrievedFromSerialization;

        protected abstract ISelfCheckDiagnosticResult GetSimulationDefaultSelfCheckResult();
        protected abstract Task ClearTestDataInternalAsync();
        /// <summary>
        /// Defaults to true so that devices without baseline support, where InitializeAsync skips
        /// ReadBaselineDataFromAidAsync, still pass the IsBaselineCaptured check in
        /// RefreshDiagnosticResultsFromAidAsync and get their results read.
        /// </summary>
        public bool IsBaselineAttempted { get; protected set; } = true;
        public bool IsBaselineCaptured { get; protected set; } = true;
        public abstract bool IsBaselineSupported { get; }
        public abstract bool IsMicrophoneInSafeMode { get; }

        public abstract Task PerformDiagnosticsAsync();
        public abstract Task RecordDiagnosticBaselineAsync();

        public bool BaselineFailReason { get; protected set; }

        protected ICategorizedLogger Logger { get; }

        protected SelfCheckServiceBase(Logger logger, ISelfCheckMemoryFieldsProvider selfCheckMemoryFieldsProvider)
        {
            Logger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            SelfCheckMemoryFieldsProvider = selfCheckMemoryFieldsProvider.ThrowIfNull(nameof(selfCheckMemoryFieldsProvider));
            _simulationDefaultSelfCheckResult = new Lazy<ISelfCheckDiagnosticResult>(GetSimulationDefaultSelfCheckResult);
        }

        protected TSelfCheckDiagnosticResult ResultsFromLiveAid { get; set; }

        protected ISelfCheckMemoryFieldsProvider SelfCheckMemoryFieldsProvider { get; }

        /// <summary>
        /// Created once per result type and cached. _serializerFactory is assigned only in live
        /// mode by OnDependenciesResolved, so this must not be read before that call or in
        /// simulation.
        /// </summary>
        protected IDynamicParameterSerializer Serializer => _serializer ??
                                                            (_serializer =
                                                                _serializerFactory.DynamicParameterSerializerFor(
                                                                    typeof(TSelfCheckDiagnosticResult)));

        protected bool IsLiveAid => DigitalParameterAccess != null;

        protected void ThrowIfSimulated()
        {
            if (!IsLiveAid)
            {
                throw new InvalidOperationException("Cannot perform live self - check firmware operations while in simulation.");
            }
        }

        /// <summary>
        /// Reads the three baseline fields in a single refresh and overwrites the baseline
        /// properties. Devices without baseline support return early and keep the current values.
        /// </summary>
        protected async Task ReadBaselineDataFromAidAsync()
        {
            ThrowIfSimulated();

            if (!IsBaselineSupported)
            {
                return;
            }

            List<ParameterIdentifier> parametersToRead = new List<ParameterIdentifier>
            {
                SelfCheckMemoryFieldsProvider.SelfCheckBaselineAttemptedStatus,
                SelfCheckMemoryFieldsProvider.SelfCheckBaselineSuccessStatus,
                SelfCheckMemoryFieldsProvider.SelfCheckBaselineFailReason,
            };

            DigitalInstrumentValues parameterData = await DigitalParameterAccess
                .RefreshCachedValuesAsync(parametersToRead)
                .ConfigureAwait(false);

            IsBaselineAttempted = parameterData[SelfCheckMemoryFieldsProvider.SelfCheckBaselineAttemptedStatus].ConvertTo<bool>();
            // Captured is forced to false when no attempt was recorded; for example, attempted
            // false with success true gives captured false.
            IsBaselineCaptured = IsBaselineAttempted && parameterData[SelfCheckMemoryFieldsProvider.SelfCheckBaselineSuccessStatus].ConvertTo<bool>();
            BaselineFailReason = parameterData[SelfCheckMemoryFieldsProvider.SelfCheckBaselineFailReason].ConvertTo<bool>();            

            // Refresh completed, clear flag
            _isDataRetrievedFromSerialization = false;
        }

        /// <summary>
        /// True exactly when SelfCheckDiagnosticResult falls through to the simulation default.
        /// </summary>
        public bool IsDataSimulated => !IsLiveAid && !_isDataRetrievedFromSerialization;

        /// <summary>
        /// Order of precedence: live results first, then deserialized results, then the simulation
        /// default. In live mode this can be null before a refresh, after a clear, or when no
        /// diagnostic was attempted.
        /// </summary>
        public ISelfCheckDiagnosticResult SelfCheckDiagnosticResult
        {
            get
            {
                if (IsLiveAid)
                {
                    return ResultsFromLiveAid;
                }

                if (_isDataRetrievedFromSerialization)
                {
                    return _deserializedResults;
                }

                return _simulationDefaultSelfCheckResult.Value;
            }
        }

        /// <summary>
        /// The subclass clears the device first; the local live result is set to null only after
        /// that completes. Live mode therefore reports null until the next refresh.
        /// </summary>
        public async Task ClearTestDataAsync()
        {
            ThrowIfSimulated();

            await ClearTestDataInternalAsync().ConfigureAwait(false);

            ResultsFromLiveAid = default(TSelfCheckDiagnosticResult);
            _isDataRetrievedFromSerialization = false;
        }

        public async Task RefreshDiagnosticResultsFromAidAsync()
        {
            ThrowIfSimulated();

            // Reset before any read, so a live result stays null if the baseline was not captured
            // or no diagnostic was attempted, instead of showing stale values.
            ResultsFromLiveAid = default(TSelfCheckDiagnosticResult);

            _isDataRetrievedFromSerialization = false;

            // The attempted flag is read in its own small refresh, and the full parameter set is
            // fetched only when it is set.
            if (IsBaselineCaptured)
            {
                DigitalInstrumentValues attemptedStatusData = await DigitalParameterAccess
                    .RefreshCachedValuesAsync(new[] { SelfCheckMemoryFieldsProvider.SelfCheckDiagnosticAttemptedStatus })
                    .ConfigureAwait(false);

                bool attemptedStatus = attemptedStatusData[SelfCheckMemoryFieldsProvider.SelfCheckDiagnosticAttemptedStatus].ConvertTo<bool>();

                if (attemptedStatus)
                {
                    ResultsFromLiveAid = new TSelfCheckDiagnosticResult();
                    // A fresh instance is created so the serializer can list the device parameters
                    // mapped onto the result type; all of them are then read in one refresh.
                    IReadOnlyList<ParameterIdentifier> parametersToRead = Serializer.ParameterAssociations(ResultsFromLiveAid).AsList();
                    DigitalInstrumentValues parameterData = await DigitalParameterAccess
                        .RefreshCachedValuesAsync(parametersToRead)
                        .ConfigureAwait(false);

                    // The subclass hook runs before deserialization, so any value it replaces in
                    // parameterData is what lands in the result.
                    OverrideParametersReadFromAid(parameterData);
                    Serializer.DeserializeParametersInto(
                        parameterData.ToDictionary(pd => pd.Key, pd => pd.Value),
                        ResultsFromLiveAid);

                    Logger.Debug(() =>
                    {
                        StringBuilder str = new StringBuilder();
                        str.AppendLine($"Self check results read from aid: \n");
                        str.AppendLine($"NumberOfUserRuns: {ResultsFromLiveAid.NumberOfUserRuns}");
                        str.AppendLine($"IsDiagnosticSuccessful: {ResultsFromLiveAid.IsDiagnosticSuccessful}");
                        str.AppendLine($"IsCircuitGood: {ResultsFromLiveAid.IsCircuitGood}");
                        str.AppendLine($"HeartRateSensorStatusAttempted: {ResultsFromLiveAid.HeartRateSensorStatusAttempted}");
                        str.AppendLine($"FrontMicrophonePercentGood: {ResultsFromLiveAid.FrontMicrophonePercentGood}");
                        str.AppendLine($"RearMicrophonePercentGood: {ResultsFromLiveAid.RearMicrophonePercentGood}");
                        str.AppendLine($"ReceiverPercentGood: {ResultsFromLiveAid.ReceiverPercentGood}");
                        str.AppendLine($"IsHeartRateSensorSuccess: {ResultsFromLiveAid.IsHeartRateSensorSuccess}");
                        str.AppendLine($"IsHeartRateSensorGood: {ResultsFromLiveAid.IsHeartRateSensorGood}");
                        return str.ToString();
                    });
                }
            }
        }

        protected virtual void OverrideParametersReadFromAid(DigitalInstrumentValues parameterData)
        {
        }

        /// <summary>
        /// Live mode writes the live results; otherwise it writes the deserialized results. The
        /// simulation default is never persisted, so a simulated service with nothing restored
        /// writes a null result.
        /// </summary>
        public void Serialize(Stream target, ISerializationStrategy serializationStrategy)
        {
            TSelfCheckDiagnosticResult selfCheckResultSource =
                this.IsLiveAid ? this.ResultsFromLiveAid : this._deserializedResults;

            TSelfCheckServiceEntity serviceEntity =
                new TSelfCheckServiceEntity
                {
                    IsBaselineAttempted = this.IsBaselineAttempted,
                    IsBaselineCaptured = this.IsBaselineCaptured,
                    SelfCheckDiagnosticResult = selfCheckResultSource,
                };

            ISerializer<TSelfCheckServiceEntity> selfCheckServiceEntitySerializer =
                serializationStrategy.GetSerializer<TSelfCheckServiceEntity>(new[] { typeof(TSelfCheckServiceEntity) });

            selfCheckServiceEntitySerializer.Serialize(serviceEntity, target);
        }

        /// <summary>
        /// Restores the baseline flags and result and sets the flag so simulation reports the
        /// restored data. In live mode the restored result is stored, but the getter keeps
        /// returning live results.
        /// </summary>
        public void Deserialize(Stream source, ISerializationStrategy serializationStrategy)
        {
            ISerializer<TSelfCheckServiceEntity> selfCheckServiceEntitySerializer =
                serializationStrategy.GetSerializer<TSelfCheckServiceEntity>(new[] { typeof(TSelfCheckServiceEntity) });

            TSelfCheckServiceEntity serviceEntity = selfCheckServiceEntitySerializer.Deserialize(source);
            IsBaselineAttempted = serviceEntity.IsBaselineAttempted;
            IsBaselineCaptured = serviceEntity.IsBaselineCaptured;
            _deserializedResults = serviceEntity.SelfCheckDiagnosticResult;
            _isDataRetrievedFromSerialization = true;
        }

        /// <summary>
        /// The subclass hook runs before the serializer factory is fetched. The factory is fetched
        /// only in live mode, since HearingAidControllerData may be absent in simulation.
        /// </summary>
        public void OnDependenciesResolved()
        {
            OnDependenciesResolvedForSubClasses();

            if (IsLiveAid)
            {
                _serializerFactory =
                    HearingAidControllerData.FirmwareControl.GetComponent<ParameterSerializerFactory>();
            }
        }

        protected virtual void OnDependenciesResolvedForSubClasses()
        {
        }

        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            UpdateSelfCheckBaselineMicThresholds(newHearingAidConfiguration, newReceiver);
        }

        protected abstract void UpdateSelfCheckBaselineMicThresholds(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver);

        /// <summary>
        /// Does nothing in simulation. In live mode the baseline is read first because
        /// RefreshDiagnosticResultsFromAidAsync decides whether to read results from
        /// IsBaselineCaptured.
        /// </summary>
        public async Task InitializeAsync()
        {
            // At this point we expect that if HearingAidControllerData was provided we've got null or valid FirmwareControl that will never change during the session.
            // We use FirmwareControl to determine whether we are simulation or real mode and to be able to use serializer in OnDependenciesResolved.
            // For real mode we access Digital Parameters through creation of the FCP connection.
            if (!IsLiveAid)
            {
                return;
            }

            if (IsBaselineSupported)
            {
                await ReadBaselineDataFromAidAsync().ConfigureAwait(false);
            }

            await RefreshDiagnosticResultsFromAidAsync()
                .ConfigureAwait(false);
        }
    }
}
