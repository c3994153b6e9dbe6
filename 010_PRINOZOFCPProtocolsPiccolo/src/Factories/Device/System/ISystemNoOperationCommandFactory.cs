/*
 * Factory contract whose parameterless CreateCommand builds an INullResponse command, alongside
 * the IHasCommandCode and IHasCapabilityBit members.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.NoOpV1 instead.")]
    public interface ISystemNoOperationCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
