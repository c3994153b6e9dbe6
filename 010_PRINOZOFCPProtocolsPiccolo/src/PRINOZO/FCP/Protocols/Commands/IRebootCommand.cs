/*
 * Requests a device reboot through an awaitable call.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Commands
{
  public interface IRebootCommand
  {
    /// <summary>
    /// Because Obsolete sets error to true, any call to this method fails compilation.
    /// </summary>
    [Obsolete("RebootDevice() is now obsolete. Please use RebootDeviceAsync() instead.", true)]
    void RebootDevice();

    Task RebootDeviceAsync();
  }
}
