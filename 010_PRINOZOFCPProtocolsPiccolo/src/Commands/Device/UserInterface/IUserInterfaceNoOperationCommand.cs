/*
 * Declares an obsolete async no-operation command for the user interface that takes no arguments
 * and returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.NoOpV1 instead.")]
    public interface IUserInterfaceNoOperationCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task RunUserInterfaceNoOperationCommandAsync();
    }
}
