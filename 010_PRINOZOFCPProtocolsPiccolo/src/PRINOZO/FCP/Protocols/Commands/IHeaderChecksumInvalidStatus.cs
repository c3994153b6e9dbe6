namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// Status interface that indicates whether the header checksum is currently invalid.
  /// </summary>
  public interface IHeaderChecksumInvalidStatus
  {
    /// <summary>
    /// True while the header checksum is invalid.
    /// </summary>
    bool IsInvalid { get; }
  }
}
