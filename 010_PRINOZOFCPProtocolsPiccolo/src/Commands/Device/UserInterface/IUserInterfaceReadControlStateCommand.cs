/*
 * Declares an obsolete async command that reads the state of one control, chosen by a
 * UserInterfaceControl value, and returns it as a raw byte array.
 */
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetControlStateV1 instead.")]
    public interface IUserInterfaceReadControlStateCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadUserInterfaceControlStateAsync(UserInterfaceControl controlObjectId);
    }
}
