/*
 * Extends the running flag with awaitable calls that enable or disable processing.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IDspRunningStatusToggle : IDspRunningStatus
  {
    Task EnableProcessingAsync();
    Task DisableProcessingAsync();
  }
}
