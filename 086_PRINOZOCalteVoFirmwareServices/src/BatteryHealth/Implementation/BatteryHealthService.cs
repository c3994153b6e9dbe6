/*
 * Produces a battery health result for a connected aid by reading its battery log and passing it
 * to the battery health calculation. ReadAndEvaluateBatteryAsync first reads the configuration
 * key, the variation package id and the active firmware version to look up battery
 * characteristics. It returns NotSupported for non-rechargeable batteries or unsupported
 * platforms. Otherwise it reads the log and the on-time, evaluates them, and when the active log
 * lacks data it evaluates the log kept with the inactive firmware and merges both. The static
 * EvaluateBattery overloads also work offline, on bytes or on a file of hex bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.CalteVo.FirmwareServices.HearingAidConfiguration;
using ManufacturerDataArea = PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.CalteVo.FirmwareServices.BatteryHealth.Implementation
{
    public class BatteryHealthService : IBatteryHealthService
    {
        /// <summary>
        /// Volume id passed to both AFS reads of the battery log.
        /// </summary>
        private const ushort BatteryLogVolumeId = 16981;

        // The log is read whole: from its start, as far as the command's 24-bit length reaches.
        private const uint WholeLogLength = 0xFFFFFF;

        private readonly IDevGetInactiveFirmwareVersionV1Command _inactiveFirmwareVersionV1Command;
        private readonly IDevGetFirmwareVersionV1Command _activeFirmwareVersionV1Command;
        private readonly IAfsReadV1Command _readLogCommand;
        private readonly ICategorizedLogger _categorizedLogger;
        /// <summary>
        /// Any platform other than these, as reported by the active firmware, yields NotSupported
        /// before the log is read.
        /// </summary>
        private static readonly IList<FirmwarePlatform> _supportedFirmwarePlatforms = new List<FirmwarePlatform>
        {
            FirmwarePlatform.Lamarr,
            FirmwarePlatform.Mozart,
        };

        /// <summary>
        /// These three fields are not set by the constructor; they must be filled in before
        /// ReadAndEvaluateBatteryAsync runs, because its first steps use them.
        /// </summary>
        [NeedsDependency]
        private readonly IInstrumentConfigurationProvider _instrumentConfigurationProvider;

        [NeedsDependency]
        private readonly IHearingAidConfigurationAccess _hearingAidConfigurationAccess;

        [NeedsDependency]
        private readonly IDigitalParameterAccess _digitalParameterAccess;

        /// <summary>
        /// Each command is checked with ThrowIfNull, and the logger is bound to a category once for
        /// all later messages.
        /// </summary>
        public BatteryHealthService(IDevGetFirmwareVersionV1Command activeVersionCommand, IDevGetInactiveFirmwareVersionV1Command inactiveVersionCommand, IAfsReadV1Command readLogCommand, Logger logger)
        {
            _inactiveFirmwareVersionV1Command = inactiveVersionCommand.ThrowIfNull(nameof(inactiveVersionCommand));
            _activeFirmwareVersionV1Command = activeVersionCommand.ThrowIfNull(nameof(activeVersionCommand));
            _readLogCommand = readLogCommand.ThrowIfNull(nameof(readLogCommand));
            _categorizedLogger = logger.BindCategory();
        }

        public async Task<BatteryHealthResult> ReadAndEvaluateBatteryAsync()
        {
            _categorizedLogger.Info("Reading HearingAidConfigurationKey from the aid and looking up BatteryCharacteristics...");
            // The configuration key and the variation package id together select the battery
            // characteristics below.
            var mhacKey = await _hearingAidConfigurationAccess.ReadHearingAidConfigurationKeyAsync().ConfigureAwait(false);
            var manufacturingVariationPackageId = await _digitalParameterAccess.ReadValueAsync<int>(ManufacturerDataArea.Mda.ManufacturingVariationPackageId).ConfigureAwait(false);
            var firmwareVersion = await _activeFirmwareVersionV1Command.GetFirmwareVersionAsync().ConfigureAwait(false);

            // Look up Battery Characteristic.   Rechargable and Supoprted firmware platform.
            var batteryCharacteristics = _instrumentConfigurationProvider.GetBatteryCharacteristics(mhacKey, manufacturingVariationPackageId);
            // If either check fails the method returns at once, so neither the log nor the on-time
            // is read.
            if (!batteryCharacteristics.IsRechargeable || !_supportedFirmwarePlatforms.Contains(firmwareVersion.FirmwarePlatform))
            {
                return new BatteryHealthResult(firmwareVersion.FirmwarePlatform, BatteryHealthDiagnosis.NotSupported);
            }

            // Comes after the platform check, yet can still throw: Mozart firmware below 10.0 has
            // no mapping in GetBatteryLogVersion.
            var batteryLogVersion = firmwareVersion.GetBatteryLogVersion();

            _categorizedLogger.Info("Reading Battery Log from the aid...");
            // Reads from offset 0 up to WholeLogLength; the true flag is the only difference from
            // the pre-DFU read, which passes false.
            var batteryLogFromDevice = await _readLogCommand.ReadAsync(BatteryLogVolumeId, FileTypeIds.BatteryLog, true, 0, WholeLogLength).ConfigureAwait(false);

            // Read
            var lifetimeHoursForAid = await ReadLifetimeHoursForAid().ConfigureAwait(false);
            _categorizedLogger.Info("Evaluating Battery Health...");
            var results = EvaluateBattery(batteryLogFromDevice, batteryLogVersion, lifetimeHoursForAid, batteryCharacteristics, _categorizedLogger, firmwareVersion.FirmwarePlatform);

            // Only NotEnoughData triggers the second read; an EnoughData result is returned with
            // an empty PreDfuBatteryLog and UsedPreDfuLogs false.
            if (results.BatteryHealthDiagnosis == BatteryHealthDiagnosis.NotEnoughData)
            {
                return await EvaluatePreDfuBatteryLogs(lifetimeHoursForAid, batteryCharacteristics, results).ConfigureAwait(false);
            }

            return results;
        }

        /// <summary>
        /// Reads DataLogGlobal.AidOnTimeHours as a double. Convert.ToInt32 rounds halves to even,
        /// so 12.5 gives 12 and 13.5 gives 14; a value outside the int range throws
        /// OverflowException.
        /// </summary>
        private async Task<int> ReadLifetimeHoursForAid()
        {
            var id = new ParameterIdentifier("DataLogGlobal", "AidOnTimeHours");
            var time = await _digitalParameterAccess.ReadValueAsync<double>(id).ConfigureAwait(false);
            return Convert.ToInt32(time, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Evaluates the log stored with the inactive firmware, using that firmware's log version
        /// and platform but the same on-time and battery characteristics, then merges the outcome
        /// into originalResults.
        /// </summary>
        private async Task<BatteryHealthResult> EvaluatePreDfuBatteryLogs(int lifetimeHoursForAid, BatteryCharacteristics batteryCharacteristics, BatteryHealthResult originalResults)
        {
            _categorizedLogger.Info("Reading Battery Log from the Pre DFU Inactive half of firmware...");
            var inactiveVersion = await _inactiveFirmwareVersionV1Command.GetInactiveFirmwareVersionAsync().ConfigureAwait(false);
            // A null version or 0.0.0.0.0 counts as an empty partition; merging with null returns
            // the original with empty pre-DFU fields.
            if (inactiveVersion?.Equals(FirmwareVersion.Parse("0.0.0.0.0")) ?? true)
            {
                _categorizedLogger.Info("There is no firmware in the inactivate partition. Returning original results.");
                return originalResults.MergeWithPreDfuLogResults(null);
            }
            _categorizedLogger.Info($"Inactive partition version: {inactiveVersion}");

            // Throws ArgumentOutOfRangeException when the inactive firmware has no battery log
            // version mapping.
            var inactiveBatteryLogVersion = inactiveVersion.GetBatteryLogVersion();

            var batteryLogFromDevice = await _readLogCommand.ReadAsync(BatteryLogVolumeId, FileTypeIds.BatteryLog, false, 0, WholeLogLength).ConfigureAwait(false);

            _categorizedLogger.Info("Evaluating Pre DFU Battery Health...");

            var preDfuResults = EvaluateBattery(batteryLogFromDevice, inactiveBatteryLogVersion, lifetimeHoursForAid, batteryCharacteristics, _categorizedLogger, inactiveVersion.FirmwarePlatform);
            // Both branches make the same merge call, and MergeWithPreDfuLogResults itself decides
            // whether the pre-DFU figures replace the original ones.
            if (preDfuResults.BatteryHealthDiagnosis == BatteryHealthDiagnosis.NotEnoughData)
            {
                _categorizedLogger.Info("Pre DFU Battery Log did not have enough data either.  Return original results, but with some preDfuRecord filled in.");
                return originalResults.MergeWithPreDfuLogResults(preDfuResults);
            }

            _categorizedLogger.Info("Pre DFU Battery Log has enough data!  Using that data.  Yay!");
            return originalResults.MergeWithPreDfuLogResults(preDfuResults);
        }

        /// <summary>
        /// Reads from a File, and then triggers the evaluation of the results.
        /// </summary>
        public static BatteryHealthResult EvaluateBattery(string batteryLogFilename, Version batteryLogVersion, BatteryCharacteristics batteryCharacteristics, ICategorizedLogger categorizedLogger = null, FirmwarePlatform firmwarePlatform = FirmwarePlatform.Unknown)
        {
            // For file input, lifetime hours are fixed at 0.
            var logs = ReadLogFromDeFile(batteryLogFilename);
            return EvaluateBattery(logs, batteryLogVersion, 0, batteryCharacteristics, categorizedLogger, firmwarePlatform);
        }

        /// <summary>
        /// Chooses the log indexes for the log version and the state-of-charge table for the
        /// battery, lets BatteryHealthCalculation estimate the percentage, and wraps the estimate
        /// in a result whose diagnosis depends only on its sign.
        /// </summary>
        public static BatteryHealthResult EvaluateBattery(byte[] batteryLogBytes, Version batteryLogVersion, int lifetimeHoursForAid, BatteryCharacteristics batteryCharacteristics, ICategorizedLogger categorizedLogger = null, FirmwarePlatform firmwarePlatform = FirmwarePlatform.Unknown)
        {
            categorizedLogger = categorizedLogger ?? Logger.Common().BindCategory();

            var logIndexes = BatteryHealthDataProvider.FillLogIndexes(batteryLogVersion);

            var stateOfChargeTable = BatteryHealthDataProvider.GetStateOfChargeTable(batteryCharacteristics.StateOfChargeTableKey);

            var batteryHealthPercentage = BatteryHealthCalculation.EstimateBatteryCapacity(batteryLogBytes,
                batteryCharacteristics,
                stateOfChargeTable,
                logIndexes,
                out var daysFoundInLog,
                out var totalPeriodicLogCount);

            // Rounds halves away from zero, so 0.125 becomes 0.13, where the default to-even
            // rounding would give 0.12.
            batteryHealthPercentage = Math.Round(batteryHealthPercentage, 2, MidpointRounding.AwayFromZero);

            BatteryHealthResult batteryHealthResult;

            // A negative estimate means too little data, and the percentage is then stored as 0.
            // Rounding happens first, so -0.004 becomes -0 and counts as EnoughData.
            if (batteryHealthPercentage < 0)
            {
                batteryHealthResult = new BatteryHealthResult(
                        BatteryHealthDiagnosis.NotEnoughData,
                        batteryCharacteristics.StateOfChargeTableKey,
                        batteryCharacteristics.BatteryCapacityInMilliAmpHours.Value,
                        lifetimeHoursForAid,
                        batteryLogVersion,
                        batteryLogBytes,
                        null,
                        null,
                        false,
                        daysFoundInLog,
                        totalPeriodicLogCount,
                        0,
                        firmwarePlatform);
            }
            else
            {
                batteryHealthResult = new BatteryHealthResult(
                        BatteryHealthDiagnosis.EnoughData,
                        batteryCharacteristics.StateOfChargeTableKey,
                        batteryCharacteristics.BatteryCapacityInMilliAmpHours.Value,
                        lifetimeHoursForAid,
                        batteryLogVersion,
                        batteryLogBytes,
                        null,
                        null,
                        false,
                        daysFoundInLog,
                        totalPeriodicLogCount,
                        batteryHealthPercentage,
                        firmwarePlatform);
            }

            categorizedLogger.Info("Battery Health Results:  " + batteryHealthResult);

            return batteryHealthResult;
        }

        /// <summary>
        /// Each line must hold one hex byte, e.g. "1F" gives 31. A blank or non-hex line throws
        /// FormatException, a value above FF throws OverflowException, and an empty file gives an
        /// empty array.
        /// </summary>
        private static byte[] ReadLogFromDeFile(string logFileName)
        {
            var logList = new List<byte>();
            var logLines = File.ReadAllLines(logFileName);
            foreach (var logLine in logLines)
            {
                var logByte = byte.Parse(logLine, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                logList.Add(logByte);
            }

            return logList.ToArray();
        }
    }
}
