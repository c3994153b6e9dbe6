/*
 * Provides only an awaitable firmware version query, with an optional forceRead flag that defaults
 * to false.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IFirmwareVersionCommand
  {
    Task<FirmwareVersion> GetFirmwareVersionAsync(bool forceRead = false);
  }
}
