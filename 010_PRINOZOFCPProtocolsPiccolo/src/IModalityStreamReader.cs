using System.Collections.Generic;
using System.Threading;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// An interface for reading isochronous data from a modality
  /// </summary>
  public interface IModalityStreamReader
  {
    /// <summary>
    /// Gets the OperableModalityIdentifier of the modality
    /// </summary>
    OperableModalityIdentifiers Modality { get; }

    /// <summary>
    /// Requests continuous isochronous data reports from the device
    /// </summary>
    /// <param name="startingSequenceNumber">If provided, start stream from a given sequence number. If null stream starts with next record</param>
    /// <param name="cancellationToken">CancellationToken to cancel the asynchronous request for data</param>
    /// <returns></returns>
    IAsyncEnumerable<IMultimodalNotification> RequestRecordsContinuousAsync(uint? startingSequenceNumber, CancellationToken cancellationToken = default);

    /// <summary>
    /// Requests isochronous data reports from the device until reaching the last available sample or some count of records.  Least
    /// preferred method for reading records from device.  Consider using RequestRecordsContinuousAsync instead.
    /// </summary>
    /// <param name="startingSequenceNumber">If provided, start stream from a given sequence number. If null stream starts with first record buffered</param>
    /// <param name="numberOfRecordsToRead">The number of records to read and provide.  Stream will terminate after reading this many records.</param>
    /// <param name="cancellationToken">CancellationToken to cancel the asynchronous request for data</param>
    /// <returns></returns>
    IAsyncEnumerable<IMultimodalNotification> RequestRecordsNonContinuousAsync(uint? startingSequenceNumber, int? numberOfRecordsToRead, CancellationToken cancellationToken = default);
  }
}
