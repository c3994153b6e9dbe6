/*
 * Records firmware exception data read from a hearing aid as indented JSON files with the .fwex
 * extension in the data tracking folder. At start of fitting, two background tasks each read the
 * same exception log object and write separate files. One holds one text line per exception frame.
 * The other holds the raw frame bytes plus computer and product details. Deferred logs (battery
 * usage and wireless performance) are written on the caller's thread. After writing, each
 * background task deletes matching files older than 30 days, and logs any failure instead of
 * throwing it.
 */
namespace ProFit.DataTracking;

using DataTrackingObjects;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using Framework.Components;
using Framework.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

public class HearingAidExceptionLogger : IHearingAidExceptionLogger
{
    private const string ExceptionLogFileExtension = ".fwex";
    private const string ExceptionLogFilePrefix = "FirmwareException_";
    private const string ExceptionLogStartFittingFileType = "StartFitting";
    private const string ExceptionLogDeferredFileType = "Deferred";

    /// <summary>
    /// Backing field for Common; the class keeps no other state, so every instance writes to the
    /// same folder.
    /// </summary>
    private static HearingAidExceptionLogger _common;

    public static IHearingAidExceptionLogger Common => ThreadSafe.LazyInit(ref _common);

    /// <summary>
    /// Returns as soon as both tasks are queued. Only serialNumber and firmwareVersion are checked
    /// here; any other null argument fails inside a task, where the error is caught and logged.
    /// </summary>
    public void LogStartFittingHearingAidExceptionsInBackground(IHearingAidExceptionLog hearingAidExceptionLog, IHearingAidConfiguration hearingAidConfiguration, string serialNumber, Side side, FirmwareVersion firmwareVersion, string pairedAidSerialNumber = null)
    {
        serialNumber.ThrowIfNull(nameof(serialNumber));
        firmwareVersion.ThrowIfNull(nameof(firmwareVersion));

        // The two tasks run with no ordering between them. They still produce different files
        // because only the second one adds a file type segment to the name.
        BackgroundTask.Run(() => LogHearingAidExceptionsV2(hearingAidExceptionLog, serialNumber, side, firmwareVersion), "LogStartFittingHearingAidExceptionsInBackground");
        BackgroundTask.Run(() => LogStartFittingHearingAidExceptions(hearingAidExceptionLog, hearingAidConfiguration, serialNumber, side, firmwareVersion, pairedAidSerialNumber), "LogStartFittingHearingAidExceptionsInBackground");
    }

    /// <summary>
    /// Runs synchronously with no try/catch, so serialization or disk errors reach the caller, and
    /// it does not clean up old files. batteryUsageLog must not be null, while
    /// wirelessPerformanceLog or its record list may be null and then count as zero records.
    /// </summary>
    public void LogDeferredHearingAidExceptions(string serialNumber, Side side, FirmwareVersion firmwareVersion, AfsLogRecords wirelessPerformanceLog, IAfsReadBatteryUsageLogV1BaseResponse batteryUsageLog, int batteryLevel)
    {
        // Create the deferred exception log entity
        HearingAidDeferredExceptionLogEntityV1 journaledException = new()
        {
            Side = side.ToString(),
            SerialNumber = serialNumber,
            BatteryLevel = batteryLevel,
            FirmwareVersion = firmwareVersion.ToString(),
            BatteryUsageLogMajorVersion = batteryUsageLog.Major,
            BatteryUsageLogMinorVersion = batteryUsageLog.Minor,
            BatteryUsageLogRecordCount = batteryUsageLog.Frames.Count,
            WirelessPerformanceLogRecordCount = wirelessPerformanceLog?.LogRecords?.Count ?? 0
        };

        // Battery usage log payload
        if (batteryUsageLog.Frames.Count > 0)
        {
            // Joins the frames' bytes in frame order; for example, two 4-byte frames give 8 bytes,
            // which encode to 12 Base64 characters.
            var b64 = batteryUsageLog.Frames
                .Select(x => x.GetBytes())
                .SelectMany(s => s)
                .ToArray();
            journaledException.BatteryUsageLogBase64String = Convert.ToBase64String(b64);
        }

        // Wireless performance log payload
        if (journaledException.WirelessPerformanceLogRecordCount > 0)
        {
            // Reached only when the count above is positive, which can only happen when both
            // wirelessPerformanceLog and its LogRecords exist.
            var b64 = wirelessPerformanceLog.LogRecords
                .SelectMany(x => x.Data)
                .ToArray();
            journaledException.WirelessPerformanceLogBase64String = Convert.ToBase64String(b64);
        }

        // Write the entry out to disk as a deferred .fwex file
        WriteExceptionLogToFile(JsonConvert.SerializeObject(journaledException, Formatting.Indented), serialNumber, side, firmwareVersion, DateTimeOffset.Now, ExceptionLogDeferredFileType);
    }

    /// <summary>
    /// Writes the file without a type segment in its name. ExceptionLog must be non-null; if it is
    /// null, the error is caught below like any other failure.
    /// </summary>
    private static void LogHearingAidExceptionsV2(IHearingAidExceptionLog hearingAidExceptionLog, string serialNumber, Side side, FirmwareVersion firmwareVersion)
    {
        ICategorizedLogger logger = Logger.Common().BindCategory();

        try
        {
            HearingAidExceptionLogEntityV2 exceptionLogEntity = new()
            {
                SerialNumber = serialNumber,
                Side = side.ToString(),
                FirmwareVersion = firmwareVersion.ToString(),
                TimeExceptionWasRead = hearingAidExceptionLog.TimeExceptionLogWasRead.ToString("u"),
                AidBootCount = hearingAidExceptionLog.AidBootCount,
                AidUptimeInSeconds = Math.Round(hearingAidExceptionLog.AidUptime.TotalSeconds, 3, MidpointRounding.AwayFromZero),
                AidLogVersionMajor = hearingAidExceptionLog.ExceptionLog!.Major,
                AidLogVersionMinor = hearingAidExceptionLog.ExceptionLog!.Minor,
                ExceptionRecords = [],
                BleFaultLogBase64String = hearingAidExceptionLog.BleFaultLogAsABase64String
            };

            // Each frame is stored through its ToString text, not its bytes, so this file is
            // readable without decoding.
            foreach (IAfsReadExceptionLogV1BaseFrame entry in hearingAidExceptionLog.ExceptionLog!.Frames)
            {
                exceptionLogEntity.ExceptionRecords.Add(entry.ToString());
            }

            string fileName = WriteExceptionLogToFile(JsonConvert.SerializeObject(exceptionLogEntity, Formatting.Indented), serialNumber, side, firmwareVersion, hearingAidExceptionLog.TimeExceptionLogWasRead);
            if (!string.IsNullOrEmpty(fileName))
            {
                // The count comes from RecordsRead on the log, not from the number of frames
                // written above.
                logger.Warn(FormattableString.Invariant($"A total of {hearingAidExceptionLog.ExceptionLog.RecordsRead} exception(s) have been logged to {fileName}"));
            }

            // Cleanup runs only after a successful write. A failure here is caught by the same
            // handler, but the new file is already on disk.
            DeleteOldLogs(logger);
        }
        catch (Exception ex)
        {
            logger.Error($"Encountered an error logging hearing aid exceptions.", ex);
        }
    }

    private static void LogStartFittingHearingAidExceptions(IHearingAidExceptionLog hearingAidExceptionLog, IHearingAidConfiguration hearingAidConfiguration, string serialNumber, Side side, FirmwareVersion firmwareVersion, string pairedAidSerialNumber = null)
    {
        ICategorizedLogger logger = Logger.Common().BindCategory();
        // These details are gathered before the try, so a failure here is not caught by the
        // handler below.
        ComputerData computerData = new();
        computerData.GetComputerDetails();

        try
        {
            HearingAidStartFittingExceptionLogEntityV1 exceptionLogEntity = new()
            {
                Side = side.ToString(),
                SerialNumber = serialNumber,
                FirmwareVersion = firmwareVersion.ToString(),
                PairedAidSerialNumber = pairedAidSerialNumber,
                Style = hearingAidConfiguration.Style.ToString(),
                DesktopOperatingSystemName = computerData.OSName,
                AidBootCount = hearingAidExceptionLog.AidBootCount,
                DesktopOperatingSystemLocale = computerData.OSLocale,
                ProductTier = hearingAidConfiguration.Tier.ToString(),
                DesktopOperatingSystemVersion = computerData.OSVersion,
                ProductProfile = hearingAidConfiguration.ProductProfile,
                Dormerex2Version = VersionNumberProvider.Instance.DORMEREX2Version,
                CrosDeviceType = (int)hearingAidConfiguration.CrosDeviceType,
                AidLogVersionMajor = hearingAidExceptionLog.ExceptionLog!.Major,
                AidLogVersionMinor = hearingAidExceptionLog.ExceptionLog!.Minor,
                ProFitVersion = VersionNumberProvider.Instance.ProFitBuildVersion,
                ExceptionLogRecordCount = hearingAidExceptionLog.ExceptionLog.Frames.Count,
                BleFaultLogBase64String = hearingAidExceptionLog.BleFaultLogAsABase64String,
                HearingAidConfigurationId = hearingAidConfiguration.HearingAidConfigurationId,
                TimeExceptionWasRead = hearingAidExceptionLog.TimeExceptionLogWasRead.ToString("u"),
                AidUptimeInSeconds = Math.Round(hearingAidExceptionLog.AidUptime.TotalSeconds, 3, MidpointRounding.AwayFromZero)
            };

            // With no frames, the payload and trace properties stay null, and the entity's
            // NullValueHandling.Ignore leaves them out of the JSON.
            if (hearingAidExceptionLog.ExceptionLog.Frames.Count > 0)
            {
                var b64 = hearingAidExceptionLog.ExceptionLog.Frames
                    .Select(x => x.GetBytes())
                    .SelectMany(s => s)
                    .ToArray();

                exceptionLogEntity.ExceptionLogBase64String = Convert.ToBase64String(b64);

                // Only add the exception trace if there is at least one exception in the log
                if (hearingAidExceptionLog.ExceptionTrace.ResponseBytes.Count > 5)
                {
                    var tr = hearingAidExceptionLog.ExceptionTrace.ResponseBytes
                    .Skip(3)
                    .ToArray();
                    exceptionLogEntity.ExceptionTraceBase64String = Convert.ToBase64String(tr);
                }
            }

            string fileName = WriteExceptionLogToFile(JsonConvert.SerializeObject(exceptionLogEntity, Formatting.Indented), serialNumber, side, firmwareVersion, hearingAidExceptionLog.TimeExceptionLogWasRead, ExceptionLogStartFittingFileType);
            if (!string.IsNullOrEmpty(fileName))
            {
                logger.Warn(FormattableString.Invariant($"A total of {hearingAidExceptionLog.ExceptionLog.RecordsRead} exception(s) have been logged to {fileName}"));
            }

            DeleteOldLogs(logger);
        }
        catch (Exception ex)
        {
            logger.Error($"Encountered an error logging hearing aid exceptions.", ex);
        }
    }

    /// <summary>
    /// Builds a name such as FirmwareException_{serial}_{side}_{firmware}_{fileType}_{UTC
    /// time}.fwex, leaving out the type segment when fileType is empty. The time uses dots instead
    /// of colons, since colons are not allowed in Windows file names, and it has one-second
    /// resolution. A second write with the same parts in the same second overwrites the first file.
    /// The folder is not created here, and the full path is returned.
    /// </summary>
    private static string WriteExceptionLogToFile(string exceptionLogJson, string serialNumber, Side side, FirmwareVersion firmwareVersion,DateTimeOffset timeExceptionLogWasRead, string fileType = null)
    {
        string fileName = $"{ExceptionLogFilePrefix}{serialNumber}_{side}_{firmwareVersion}_{timeExceptionLogWasRead.ToUniversalTime():yyyy-MM-dd HH.mm.ss}{ExceptionLogFileExtension}";
        if (!String.IsNullOrEmpty(fileType))
        {
            fileName = $"{ExceptionLogFilePrefix}{serialNumber}_{side}_{firmwareVersion}_{fileType}_{timeExceptionLogWasRead.ToUniversalTime():yyyy-MM-dd HH.mm.ss}{ExceptionLogFileExtension}";
        }
        string filePath = Path.Combine(TrackData.DataTrackingFileLocation, fileName);
        File.WriteAllText(filePath, exceptionLogJson);

        return filePath;
    }

    /// <summary>
    /// The pattern matches every file type (untyped, start-fitting and deferred). A file is deleted
    /// only when its local creation time is strictly more than 30 days before now. A failing delete
    /// throws to the caller's handler and skips the remaining files.
    /// </summary>
    private static void DeleteOldLogs(ICategorizedLogger logger)
    {
        string searchPattern = $"{ExceptionLogFilePrefix}*{ExceptionLogFileExtension}";
        IEnumerable<string> filePaths = Directory.EnumerateFiles(TrackData.DataTrackingFileLocation, searchPattern);

        foreach (string filePath in filePaths)
        {
            FileInfo file = new(filePath);
            DateTime creationTime = file.CreationTime;
            if ((DateTime.Now - creationTime).TotalDays > 30)
            {
                logger.Warn($"Deleting {file.FullName} log file as it is older than 30 days.");
                File.Delete(filePath);
            }
        }
    }
}
