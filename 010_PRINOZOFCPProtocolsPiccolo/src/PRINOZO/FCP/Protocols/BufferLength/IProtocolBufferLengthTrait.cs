namespace PRINOZO.FCP.Protocols.BufferLength
{
  /// <summary>
  /// An interface to determine a length of a buffer in bytes for a FW message.
  /// </summary>
  public interface IProtocolBufferLengthTrait
  {
    /// <summary>
    /// Buffer size in bytes for a firmware message.
    /// </summary>
    int BufferByteCount { get; }
  }
}
