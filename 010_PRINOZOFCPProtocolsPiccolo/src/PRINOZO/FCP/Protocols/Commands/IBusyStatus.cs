namespace PRINOZO.FCP.Protocols.Commands
{
  /// <summary>
  /// An interface to indicate whether the target is busy processes a command.
  /// </summary>
  public interface IBusyStatus
  {
    /// <summary>
    /// True while the target is still processing a command.
    /// </summary>
    bool IsBusy { get; }
  }
}
