namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// Status interface that indicates whether the slave has indicated a write error.
  /// </summary>
  public interface IHasWriteErrorOccurredStatus
  {
    /// <summary>
    /// True once the slave has reported a write error.
    /// </summary>
    bool HasWriteErrorOccurred { get; }
  }
}
