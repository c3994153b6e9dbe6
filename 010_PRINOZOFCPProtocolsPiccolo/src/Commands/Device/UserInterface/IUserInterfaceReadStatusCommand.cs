/*
 * Declares an obsolete async command that reads the user interface status and returns it as
 * UserInterfaceStatusFlags.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetStatusV1 instead.")]
    public interface IUserInterfaceReadStatusCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<UserInterfaceStatusFlags> ReadUserInterfaceStatusAsync();
    }
}
