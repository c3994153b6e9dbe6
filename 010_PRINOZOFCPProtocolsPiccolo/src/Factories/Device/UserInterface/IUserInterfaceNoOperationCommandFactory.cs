/*
 * Factory contract whose parameterless CreateCommand yields an INullResponse command, alongside
 * IHasCommandCode and IHasCapabilityBit.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.UserInterface
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.UserInterface.NoOpV1 instead.")]
    public interface IUserInterfaceNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
