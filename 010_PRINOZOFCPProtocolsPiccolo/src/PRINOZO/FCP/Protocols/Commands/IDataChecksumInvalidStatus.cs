namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// Status interface that indicates whether the slave buffer checksum is currently invalid.
  /// </summary>
  public interface IDataChecksumInvalidStatus
  {
    /// <summary>
    /// True while the data checksum is invalid.
    /// </summary>
    bool IsInvalid { get; }
  }
}
