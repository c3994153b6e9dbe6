/*
 * Holds one snapshot of a hearing aid's exception data: the exception log response, the exception
 * trace, an optional BLE fault log already encoded as base-64, the boot count, the uptime and the
 * local time at which the log was read. The constructor picks out the last log frame as the most
 * recent exception. TryGetTimeOfExceptionThatCausedLastBoot uses that frame and the boot count to
 * decide whether the current boot followed that exception. It then takes the frame's own timestamp
 * or, failing that, estimates the time from the read time and the uptime. ToString renders every
 * value as labelled lines for logging.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    public record HearingAidExceptionLog : IHearingAidExceptionLog
    {
        private readonly IAfsReadExceptionLogV1BaseResponse _exceptionLog;
        private readonly IAfsReadExceptionLogV1BaseFrame _mostRecentException;
        private readonly IAfsReadExceptionTraceV1BaseResponse _exceptionTrace;
        /// <summary>
        /// Can hold null, since the constructor copies a nullable argument straight in; ToString
        /// prints "Empty" in that case.
        /// </summary>
        private readonly string _bleFaultLogAsBase64String;
        /// <summary>
        /// Reference point for the estimate in TryGetTimeOfExceptionThatCausedLastBoot, so it
        /// should be taken close to when the uptime was sampled.
        /// </summary>
        private readonly DateTimeOffset _timeExceptionLogWasRead;
        private readonly int _aidBootCount;
        private readonly TimeSpan _aidUptime;

        public IAfsReadExceptionLogV1BaseResponse ExceptionLog => _exceptionLog;

        public IAfsReadExceptionLogV1BaseFrame MostRecentException => _mostRecentException;

        public IAfsReadExceptionTraceV1BaseResponse ExceptionTrace => _exceptionTrace;

        public string BleFaultLogAsABase64String => _bleFaultLogAsBase64String;

        public DateTimeOffset TimeExceptionLogWasRead => _timeExceptionLogWasRead;

        public int AidBootCount => _aidBootCount;

        public TimeSpan AidUptime => _aidUptime;

        public HearingAidExceptionLog(IAfsReadExceptionLogV1BaseResponse? exceptionLog, string? bleFaultLogAsABase64String, DateTimeOffset timeExceptionLogWasRead,
            int aidBootCount, TimeSpan aidUptime, IAfsReadExceptionTraceV1BaseResponse exceptionTrace)
        {
            _exceptionLog = exceptionLog.ThrowIfNull(nameof(exceptionLog));
            _exceptionTrace = exceptionTrace.ThrowIfNull(nameof(exceptionTrace));
            // The last entry in Frames is taken as the newest record. This depends on Frames
            // holding at least one element whenever RecordsRead is positive. With no records the
            // value stays null, and TryGetTimeOfExceptionThatCausedLastBoot then returns (false,
            // null, null).
            _mostRecentException = exceptionLog.RecordsRead > 0 ? exceptionLog.Frames[exceptionLog.Frames.Count - 1] : null;
            _bleFaultLogAsBase64String = bleFaultLogAsABase64String;
            _timeExceptionLogWasRead = timeExceptionLogWasRead;
            _aidBootCount = aidBootCount;
            _aidUptime = aidUptime;
        }

        /// <summary>
        /// Returns a tuple. The first value says whether the current boot follows the newest logged
        /// exception, and the other two are null when it does not.
        /// </summary>
        public (bool wasLastBootCausedByException, DateTimeOffset? timeOfException, bool? isExceptionReportedTimeAccurate)
            TryGetTimeOfExceptionThatCausedLastBoot()
        {
            const int aidClockSecondsInFrame = 3; // time after boot that aid clock i2c command is executed.

            // Only the low 8 bits of each count are compared, so the check survives wraparound.
            // For example, AidBootCount 256 gives 0, and a frame BootCount of 255 gives (255 + 1)
            // & 0xFF = 0, which counts as a match. Any other boot count means the aid has rebooted
            // since that exception.
            if (MostRecentException is null || (AidBootCount & 0xFF) != ((MostRecentException.BootCount + 1) & 0xFF))
            {
                // Error is in the past; not the boot from this recent exception.
                return (false, null, null);
            }

            // Only the listed frame types carry a DateTime. Any other frame type maps to UtcEpoch
            // and is handled the same way as a frame whose date was never set.
            DateTimeOffset? timestamp = MostRecentException switch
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
                _ => DateTimeElementDefinition.UtcEpoch,
            };

            // A worked case: if the log was read at 12:00:00 and the uptime was 10 minutes, the
            // estimate is 12:00:00 minus (3 s + 10 min) = 11:49:57. This branch returns true as
            // the third value. The branch that uses the logged timestamp returns false.
            if (timestamp == DateTimeElementDefinition.UtcEpoch)
            {
                // Exception doesn't have a valid date, so instead estimate time the
                // exception happened as being the time last seen the exception log
                // subtracting uptime of the aid at the time.
                DateTimeOffset predictedTimeOfExceptionThatCausedLastBoot = TimeExceptionLogWasRead
                        .Subtract(TimeSpan.FromSeconds(aidClockSecondsInFrame) + AidUptime);
                return (true, predictedTimeOfExceptionThatCausedLastBoot, true);
            }
            else
            {
                // Aid clock gets set a short time after boot.
                // Exception date is consider off set by that aid frame period.
                // Predict time of exception is close enough to the exception date read in log.
                return (true, timestamp, false);
            }
        }

        /// <summary>
        /// Lines are joined with "\r\n". A missing newest exception prints "None" and a missing
        /// fault log prints "Empty".
        /// </summary>
        public override string ToString()
        {
            return $"Aid Boot Count (total): {AidBootCount}\r\n" +
                $"Aid Boot Count (least significant 8-bits): {AidBootCount & 0xFF}\r\n" +
                $"Aid Uptime: {AidUptime}\r\n" +
                $"Time that Exception Log was read: {TimeExceptionLogWasRead}\r\n" +
                $"Exception Log: {ExceptionLog}\r\n" +
                $"Most Recent Exception in the Exception Log: {MostRecentException?.ToString() ?? "None"}\r\n" +
                $"BLE Fault Log as base-64 string: {BleFaultLogAsABase64String ?? "Empty"}";
        }
    }
}
