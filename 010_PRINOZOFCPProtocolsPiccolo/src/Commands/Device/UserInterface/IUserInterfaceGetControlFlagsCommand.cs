/*
 * Declares an obsolete async command that reads the user interface control flags as
 * UserInterfaceGetSetControlFlags, with no arguments.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlFlagsV1 instead.")]
    public interface IUserInterfaceGetControlFlagsCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<UserInterfaceGetSetControlFlags> GetControlFlagsAsync();
    }
}
