/*
 * Exposes a single read-only flag that reports whether the DSP is running.
 */
namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IDspRunningStatus
  {
    bool IsDspRunning { get; }
  }
}
