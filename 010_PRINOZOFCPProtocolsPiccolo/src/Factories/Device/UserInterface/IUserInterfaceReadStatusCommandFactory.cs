/*
 * Factory contract for a parameterless command whose result is a UserInterfaceStatusFlags value,
 * alongside IHasCommandCode and IHasCapabilityBit.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.GetStatusV1 instead.")]
    public interface IUserInterfaceReadStatusCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<UserInterfaceStatusFlags> CreateCommand();
    }
}
