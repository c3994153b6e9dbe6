/*
 * Offers one awaitable query for whether the device is muted.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IMutedStatus
  {
    Task<bool> IsMutedAsync();
  }
}
