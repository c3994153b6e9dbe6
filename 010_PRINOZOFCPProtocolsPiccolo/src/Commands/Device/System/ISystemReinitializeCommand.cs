/*
 * Declares an obsolete async reinitialize command with two overloads: one takes an int memoryIndex
 * and the other takes no argument.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReinitV1 instead.")]
    public interface ISystemReinitializeCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ReinitializeDeviceAsync(int memoryIndex);
        Task ReinitializeDeviceAsync();
    }
}
