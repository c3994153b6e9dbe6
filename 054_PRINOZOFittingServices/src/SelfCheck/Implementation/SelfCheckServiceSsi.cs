/*
 * Runs self-check on a hearing aid reached over SSI, sending commands through
 * ISelfDiagnosticCommands from the firmware control and then re-reading results through the base
 * class. The baseline and diagnostics operations call ThrowIfSimulated first, and baseline
 * recording also requires IsBaselineSupported: a live aid exposing all three baseline memory
 * fields. Clearing test data zeroes the self-check memory fields, adding the baseline fields only
 * when supported, and commits them. The safe-mode flag is read from the aid lazily, cached in a
 * field, and discarded after each diagnostics run. Simulated aids get a fixed all-passing result
 * instead.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;


namespace PRINOZO.Fitting.Services.SelfCheck.Implementation
{
    /// <summary>
    /// Service handling Self-Check on a live or Virtual Aid connected over SSI
    /// </summary>
    public class SelfCheckServiceSsi : SelfCheckServiceBase<SelfCheckDiagnosticResultEntityV1, SelfCheckServiceEntityV1>
    {
        /// <summary>
        /// Cache for IsMicrophoneInSafeMode; null means not yet read, and PerformDiagnosticsAsync
        /// sets it back to null.
        /// </summary>
        private bool? _isMicrophoneInSafeMode;


        /// <summary>
        /// Constructor
        /// </summary>
        public SelfCheckServiceSsi(Logger logger, ISelfCheckMemoryFieldsProvider selfCheckMemoryFieldsProvider) : base(logger, selfCheckMemoryFieldsProvider)
        {
        }

        /// <inheritdoc />
        protected override void UpdateSelfCheckBaselineMicThresholds(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
        }

        /// <summary>
        /// True if the baseline is supported. This is determined by checking if the required memory fields
        /// are available for the device connected
        /// </summary>
        public override bool IsBaselineSupported => IsLiveAid &&
                                                    DigitalParameterAccess.Contains(SelfCheckMemoryFieldsProvider.SelfCheckBaselineAttemptedStatus) &&
                                                    DigitalParameterAccess.Contains(SelfCheckMemoryFieldsProvider.SelfCheckBaselineSuccessStatus) &&
                                                    DigitalParameterAccess.Contains(SelfCheckMemoryFieldsProvider.SelfCheckBaselineFailReason);


        /// <inheritdoc/>
        public override bool IsMicrophoneInSafeMode => _isMicrophoneInSafeMode ?? (bool)(_isMicrophoneInSafeMode = GetSelfCheckSafeModeEnable());


        /// <summary>
        /// This method enables the microphone baseline comparison for Self-Check
        /// </summary>
        public override async Task RecordDiagnosticBaselineAsync()
        {
            // The simulation check runs before the support check, so a simulated aid is rejected
            // for simulation, not for baseline support.
            ThrowIfSimulated();

            // Thrown when the aid is not live or lacks any of the three baseline fields.
            if (!IsBaselineSupported)
                throw new NotSupportedException("This device doesn't support calculating baseline for self check.");

            // Recording must finish on the aid before the baseline is read back; reading first
            // would return the previous baseline.
            await HearingAidControllerData.FirmwareControl.GetComponent<ISelfDiagnosticCommands>().RecordDiagnosticBaselineAsync().ConfigureAwait(false);
            await ReadBaselineDataFromAidAsync().ConfigureAwait(false);
            // Drops any results held from the live aid after a new baseline, so earlier results
            // are not reused.
            ResultsFromLiveAid = null;
        }

        /// <summary>
        /// This method starts Self-Check diagnostics on the aid and refreshes the results.
        /// </summary>
        public override async Task PerformDiagnosticsAsync()
        {
            // Simulated aids cannot run diagnostics; simulation results come from
            // GetSimulationDefaultSelfCheckResult.
            ThrowIfSimulated();

            await HearingAidControllerData.FirmwareControl.GetComponent<ISelfDiagnosticCommands>().PerformDiagnosticsAsync().ConfigureAwait(false);
            // Results are refreshed only after the aid reports the diagnostics command complete.
            await RefreshDiagnosticResultsFromAidAsync().ConfigureAwait(false);
            // The diagnostics run may change the safe-mode state, so the cache is cleared and the
            // next IsMicrophoneInSafeMode read queries the aid again.
            _isMicrophoneInSafeMode = null;
        }


        /// <inheritdoc />
        protected override ISelfCheckDiagnosticResult GetSimulationDefaultSelfCheckResult()
        {
            // Every check passes, percentages sit at 100, and the user run count is zero.
            return new SelfCheckDiagnosticResultEntityV1
                   {
                       IsDiagnosticSuccessful = true,
                       IsCircuitGood = true,
                       ReceiverPercentGood = 100,
                       FrontMicrophonePercentGood = 100,
                       RearMicrophonePercentGood = 100,
                       NumberOfUserRuns = 0,
                       HeartRateSensorStatusAttempted = true,
                       IsHeartRateSensorSuccess = true
                   };
        }

        /// <inheritdoc />
        protected override async Task ClearTestDataInternalAsync()
        {
            // Values are only staged here; CommitWritesAsync on the next line sends them, so
            // dropping it leaves the aid unchanged.
            DigitalParameterAccess.WriteValues(GetDefaultDigitalInstrumentValues(), MirroredParameterOption.Memory, true);
            await DigitalParameterAccess.CommitWritesAsync(true).ConfigureAwait(false);

            // After the baseline fields are zeroed, the baseline is read again so the held
            // baseline data matches the cleared aid.
            if (IsBaselineSupported)
                await ReadBaselineDataFromAidAsync().ConfigureAwait(false);
        }

        private bool GetSelfCheckSafeModeEnable()
        {
            // The property calls this only while the cache is null, so this guard matters only for
            // other callers.
            if (_isMicrophoneInSafeMode.HasValue)
                return _isMicrophoneInSafeMode.Value;

            // A simulated aid or one without the safe-mode field reports false, and the property
            // caches that false.
            if (!IsLiveAid || !DigitalParameterAccess.Contains(SelfCheckMemoryFieldsProvider.SelfCheckSafeModeEnable))
                return false;

            // Blocks the calling thread until the refresh of this single field finishes, then
            // takes its value from the returned map and converts it to bool.
            return DigitalParameterAccess.RefreshCachedValuesAsync(new[] { SelfCheckMemoryFieldsProvider.SelfCheckSafeModeEnable }, true, true).AwaitSynchronously()[
                SelfCheckMemoryFieldsProvider.SelfCheckSafeModeEnable].ConvertTo<bool>();
        }

        private DigitalInstrumentValues GetDefaultDigitalInstrumentValues()
        {
            // Twenty fields reset to 0, covering statuses, grades, attempt and pass counters,
            // timed mic results and the overall checksum.
            var defaultDigitalInstrumentValues = new DigitalInstrumentValues
                                                 {
                                                     // Default values
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckDiagnosticSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckCircuitSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckReceiverSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckFrontMicSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckRearMicSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckOverallCheckSumInvalid, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckHeartRateSensorAttemptedStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckHeartRateSensorSuccessStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckReceiverGrade, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckFrontMicGrade, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckRearMicGrade, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckProFitDiagnosticAttemptCounter, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckMobileAppDiagnosticAttemptCounter, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckProFitDiagnosticPassCounter, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckMobileAppDiagnosticPassCounter, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckTimedFrontMicAttemptStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckTimedFrontMicPassStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckTimedRearMicAttemptStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckTimedRearMicPassStatus, 0 },
                                                     { SelfCheckMemoryFieldsProvider.SelfCheckOverallCheckSum, 0 }
                                                 };

            // The five baseline fields are written only when the aid supports them, so no write
            // targets a field the device lacks.
            if (IsBaselineSupported)
                defaultDigitalInstrumentValues.AddRange(new DigitalInstrumentValues
                                                        {
                                                            { SelfCheckMemoryFieldsProvider.SelfCheckBaselineAttemptedStatus, 0 },
                                                            { SelfCheckMemoryFieldsProvider.SelfCheckBaselineSuccessStatus, 0 },
                                                            { SelfCheckMemoryFieldsProvider.SelfCheckBaselineFailReason, 0 },
                                                            { SelfCheckMemoryFieldsProvider.SelfCheckBaselineCheckSum, 0 },
                                                            { SelfCheckMemoryFieldsProvider.SelfCheckBaseCheckSumInvalid, 0 }
                                                        });

            // The collection is built anew on each call, so callers never share it.
            return defaultDigitalInstrumentValues;
        }


    }
}
