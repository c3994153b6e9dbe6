/*
 * Factory contract whose parameterless CreateCommand builds a command with an INullResponse
 * result, alongside the IHasCommandCode and IHasCapabilityBit members.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ClearExceptionV1 instead.")]
    public interface ISystemClearExceptionCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
