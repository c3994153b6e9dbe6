/*
 * Declares an obsolete async command that forces one user interface input, chosen by int object
 * ID, active or inactive through a boolean.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.ForceInputV1 instead.")]
    public interface IUserInterfaceForceInputCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task ForceUserInterfaceInputAsync(int userInterfaceObjectID, bool forceActive);
    }
}
