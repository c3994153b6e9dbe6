/*
 * Factory contract whose parameterless CreateCommand yields an INullResponse command, alongside
 * the IHasCommandCode and IHasCapabilityBit members.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetDataLogV1 instead.")]
    public interface ISystemResetDataLogCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand();
    }
}
