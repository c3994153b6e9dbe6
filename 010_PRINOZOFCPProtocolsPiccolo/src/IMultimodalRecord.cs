using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// A container interface for information supplied as part of an enum arranger
  /// record containing useful information including timing information, 
  /// sequencing for restart, flags, and actual record data.
  /// </summary>
  public interface IMultimodalRecord
  {
    /// <summary>
    /// The ID of the modality that produced the record.
    /// </summary>
    OperableModalityIdentifiers ModalityIdentifier { get; }

    /// <summary>
    /// A flag that indicates whether this is the most recent frame available on the
    /// stream's ring buffer.
    /// </summary>
    bool IsLastAvailableRecord { get; }

    /// <summary>
    /// A v2 flag that indicates whether this is the first packet provided after the
    /// ring buffer was initialized or changed due to some circumstance (preset change, reboot, etc.)
    /// </summary>
    bool IsFirstFrameAfterBoot { get; }

    /// <summary>
    /// A v2 flag that indicates whether or not this packets contents are completely volatile.
    /// Non-volatile frames should be identical to one from the same sequence number at any point
    /// until the ring buffer is restarted.
    /// </summary>
    bool IsVolatile { get; }

    /// <summary>
    /// The Sequence Number generated sequentially by the target firmware's middleware
    /// that sequences the frames that it wrote to the ring buffer.  This should be the 
    /// most precisely available value for locating a record.
    /// </summary>
    uint SequenceNumber { get; }

    /// <summary>
    /// Gets the boot count during which the packet was generated.
    /// </summary>
    byte BootCount { get; }

    /// <summary>
    /// The 32-bit timestamp in milliseconds that the packet was created. This value may wrap
    /// over the lifetime of a device power state, so clients should rely on the remaining metadata
    /// when trying to determine time-based information.
    /// </summary>
    uint Timestamp { get; }

    /// <summary>
    /// The Number of frames supplied as part of the transaction.  This may be less than the total
    /// frames that the device has provided requested.  If you know beforehand how many frames you requested,
    /// clients should use this value to calculate the next sequence number to query.
    /// </summary>
    int FrameCount { get; }

    /// <summary>
    /// An IEnumerable&lt;byte&gt; containing record byte data for the specified request.
    /// </summary>
    IReadOnlyList<byte> ModalityUniqueData { get; }
  }
}
