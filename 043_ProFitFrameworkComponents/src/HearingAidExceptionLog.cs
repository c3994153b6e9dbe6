using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using static PRINOZO.Common.Parameters.LogicalDefinitions.DateTimeElementDefinition;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// Holds an exception log read from a hearing aid, with the aid's boot count and uptime at read
    /// time, so the time of the fault behind the last reboot can be worked out.
    /// </summary>
    public class HearingAidExceptionLog
    {
        public HearingAidExceptionLog(
            IAfsReadExceptionLogV1BaseResponse exceptionLog,
            DateTimeOffset timeExceptionLogWasRead,
            int aidBootCount,
            TimeSpan aidUptime,
            string? bleFaultLogAsBase64String)
        {
            // The exception log is only required when no BLE fault log is given; with a BLE fault
            // log it may be null or empty.
            if (string.IsNullOrEmpty(bleFaultLogAsBase64String))
            {
                exceptionLog.ThrowIfNull(nameof(exceptionLog));

                if (0 == exceptionLog.RecordsRead)
                {
                    throw new ArgumentException("Must contain at least one exception record.", nameof(exceptionLog));
                }
            }

            ExceptionLog = exceptionLog;
            // The last frame is taken as the most recent exception; it is null when the log or its
            // frames are null or empty.
            MostRecentException = exceptionLog?.Frames?.LastOrDefault();
            TimeExceptionLogWasRead = timeExceptionLogWasRead;
            AidBootCount = aidBootCount;
            AidUptime = aidUptime;
            BleFaultLogAsABase64String = bleFaultLogAsBase64String;
        }

        public IAfsReadExceptionLogV1BaseResponse ExceptionLog { get; }
        public IAfsReadExceptionLogV1BaseFrame? MostRecentException { get; }
        public string? BleFaultLogAsABase64String { get; }
        public DateTimeOffset TimeExceptionLogWasRead { get; }
        public int AidBootCount { get; }
        public TimeSpan AidUptime { get; }

        /// <summary>
        /// Hearing aid stores a count of the number of boots that have occured.
        /// Each time there is an exception or a NMI reset the hearign aid logs the time of the exception in a list of boot events.
        /// By matching the bootcount stored in the aid with the most recently stored boot in the list we can calcaulte the time of the boot.
        /// </summary>
        /// <returns>A value tuple containing (bool parsingSuccessful, DateTimeOffset? dateTime, bool? dateTimeGuessed)</returns>
        [SuppressMessage("Major Code Smell", "S2447:\'null\' should not be returned from a \'bool\' method", Justification = "Value Tuples are structs")]
        public (bool parsingSuccessful, DateTimeOffset? dateTime, bool? dateTimeGuessed) TryGetTimeOfExceptionThatCausedLastBoot()
        {
            // The most recent record only explains the last boot when the aid booted once after
            // it, e.g. record BootCount 41 and AidBootCount 42. Any other count gives (false,
            // null, null).
            if (MostRecentException is not null && AidBootCount == MostRecentException.BootCount + 1)
            {
                // Frames without a time, and unknown frame types, map to UtcEpoch, which marks the
                // time as unknown below.
                DateTimeOffset? dateTime = MostRecentException switch
                {
                    IAfsReadExceptionLogV1CfxDoubleExceptionRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1CfxExceptionRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1CfxInterimWatchdogRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1Cm3ExceptionRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1Cm3HardwareWatchdogRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1Cm3NvmWriteErrorFrame f => f.DateTime,
                    IAfsReadExceptionLogV1DefaultRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1QpAssertionRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1QpErrorRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1QpExceptionRecordFrame f => f.DateTime,
                    IAfsReadExceptionLogV1BootloaderDoubleExceptionRecordFrame => UtcEpoch,
                    IAfsReadExceptionLogV1GeneralRecordFrame => UtcEpoch,
                    _ => UtcEpoch
                };

                // A frame that really holds UtcEpoch as its time is also treated as unknown and
                // gets a guessed time.
                if (dateTime == UtcEpoch)
                {
                    // We have a general record frame, a bootloader record frame, or Default record frame that doesn't contain a real exception record time. 
                    // Since it does not have a date we backdate/guess the time as 3 seconds before the current uptime, assuming uptime for total time for us to query reset and connect to the log reading hardware.
                    var leadLagOverhead = TimeSpan.FromSeconds(3);
                    // The boot is placed uptime plus 3 s before the read, e.g. read at 12:00:10
                    // with 7 s uptime gives 12:00:00.
                    var dateTimeGuess = TimeExceptionLogWasRead.Subtract(leadLagOverhead + AidUptime);
                    return (true, dateTimeGuess, true);
                }
                else
                {
                    return (true, dateTime, false);
                }
            }

            return (false, null, null);
        }
    }
}
