using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
  /// <summary>
  /// A wrapper object for an IMultimodalRecord that contains aspects of parsing the state of the stream itself.
  /// </summary>
  public interface IMultimodalNotification
  {
    /// <summary>
    /// Gets the OperableModalityIdentifier of the modality from which this notification was produced.
    /// </summary>
    OperableModalityIdentifiers ModalityIdentifier { get; }

    /// <summary>
    /// Gets whether the target device has indicated that it has provided the most-recent record.  Although
    /// backwards-compatibility is supported with this protocol, it means that this flag may indicate true
    /// in the case of older devices even when they do continue to have more data to stream.
    /// </summary>
    bool HasMostRecentRecordBeenProvided { get; }

    /// <summary>
    /// Gets whether the stream has been canceled.  When this is TRUE, a modality stream can/should
    /// consider the stream terminated from the hearing aid.
    /// </summary>
    bool IsCanceled { get; }

    /// <summary>
    /// Gets the RequestID that corresponds to the data type.  Useful for routing requests to IObserver
    /// of the correct type.
    /// </summary>
    int RequestId { get; }

    /// <summary>
    /// IMultimodalRecord containing the payload + description
    /// of the further multimodal information transmitted as part of the request.
    /// </summary>
    IMultimodalRecord Record { get; }
  }
}
