using System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Interface for the hearing aid firmware's exception
  /// log/response retrieved from the hearing aid
  /// </summary>
  public interface IHearingAidExceptionLog
  {
    /// <summary>
    /// An object of type IAfsReadExceptionLogV1BaseResponse that is 
    /// a deserialized version of the binary info contained in the 
    /// Exception Log.
    /// </summary>
    IAfsReadExceptionLogV1BaseResponse ExceptionLog { get; }

    /// <summary>
    /// The most recent exception listed in the 
    /// ExceptionsLog of type IAfsReadExceptionLogV1BaseResponse 
    /// </summary>
    IAfsReadExceptionLogV1BaseFrame MostRecentException { get; }

    /// <summary>
    /// An object of type IAfsReadExceptionTraceV1BaseResponse that is 
    /// a deserialized version of the exception trace data contained in the 
    /// DSP Memory.
    /// </summary>
    IAfsReadExceptionTraceV1BaseResponse ExceptionTrace { get; }

    /// <summary>
    /// A string containing the Base 64 Encoded representation of a 
    /// byte stream containing the BLE fault info.
    /// </summary>
    string BleFaultLogAsABase64String { get; }

    /// <summary>
    /// The time when the exception log was read from the hearing aid
    /// </summary>
    DateTimeOffset TimeExceptionLogWasRead { get; }

    /// <summary>
    /// The number of times the hearing aid has restarted
    /// </summary>
    int AidBootCount { get; }

    /// <summary>
    /// Amount of time the hearing aid has been powered ON
    /// </summary>
    TimeSpan AidUptime { get; }

    /// <summary>
    /// Checks if the hearing aid last restarted because of an exception
    /// </summary>
    /// <returns>Item 1: bool indicating if there is a throwException
    /// between the top entry in the ExceptionsLog and the last time the 
    /// hearing aid started up<para />
    /// Item 2: DateTimeOffset? indicates the DateTimeOffset of the exception 
    /// that caused the restart. If this value is null, it indicates a failure 
    /// occurred trying determine the time.<para />
    /// Item 3: bool? indicates if the difference between the most recent exception 
    /// and last reported time that the hearing aid powered up is less than the
    /// established threshold that the hearing aid's DateTime clock is off.</returns>
    (bool wasLastBootCausedByException, DateTimeOffset? timeOfException, bool? isExceptionReportedTimeAccurate) TryGetTimeOfExceptionThatCausedLastBoot();
  }
}
