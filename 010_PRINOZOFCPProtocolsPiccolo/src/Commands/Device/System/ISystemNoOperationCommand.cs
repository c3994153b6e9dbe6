/*
 * Declares an obsolete async no-operation command that takes no arguments and returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.NoOpV1 instead.")]
    public interface ISystemNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunNoOperationCommandAsync();
    }
}
