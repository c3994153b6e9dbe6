using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// Service providing the ability to pull and persist Exception Log's
  /// </summary>
  public interface IHearingAidExceptionService
  {
    /// <summary>
    /// Logic to pull the exception log from the hearing aid
    /// </summary>
    /// <param name="eraseFromAid">Indicates if the exception log should be erased from the hearing aid after reading the exception log.</param>
    /// <param name="cancellationToken">The CancellationToken that can be used to cancel the request</param>
    /// <returns>Task of type IHearingAidExceptionLog</returns>
    Task<IHearingAidExceptionLog> PullExceptionLogFromHearingAidAsync(bool eraseFromAid, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logic to parse the exception log from the hearing aid.
    /// </summary>
    /// <param name="exceptionLog">An object of type IAfsReadExceptionLogV1BaseResponse</param>
    /// <param name="bleFaultLog">An object of type IAfsReadBleFaultLogV1BaseResponse</param>
    /// <param name="timeExceptionLogWasRead">Time when the exception log was read from the hearing aid</param>
    /// <param name="aidBootCount">The number of times the hearing aid has restarted</param>
    /// <param name="aidUptime">The amount of time the hearing aid has been operational since the most recent restart</param>
    /// <param name="eraseFromAid">Indicates if the exception log should be erased from the hearing aid after reading the exception log.</param>
    /// <param name="exceptionTrace">An object of type IAfsReadExceptionTraceV1BaseResponse</param>
    /// <param name="cancellationToken">The CancellationToken that can be used to cancel the request</param>
    /// <returns>Task of type IHearingAidExceptionLog</returns>
    Task<IHearingAidExceptionLog> ParseHearingAidExceptionLogAsync(
      IAfsReadExceptionLogV1BaseResponse exceptionLog,
      IAfsReadBleFaultLogV1BaseResponse bleFaultLog,
      System.DateTimeOffset timeExceptionLogWasRead,
      int aidBootCount,
      System.TimeSpan aidUptime,
      bool eraseFromAid,
      IAfsReadExceptionTraceV1BaseResponse exceptionTrace,
      CancellationToken cancellationToken = default);

    /// <summary>
    /// Logic to erase all the Exception Log contents from the Hearing Aid
    /// </summary>
    /// <param name="cancellationToken">The CancellationToken that can be used to cancel the request</param>
    /// <returns></returns>
    Task EraseHearingAidExceptionLogAsync(CancellationToken cancellationToken = default);
  }
}
