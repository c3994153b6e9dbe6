/*
 * Adds an awaitable setter taking isMuting alongside the inherited mute query.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IMutedStatusToggle : IMutedStatus
  {
    Task SetMuteStatusAsync(bool isMuting);
  }
}
