/*
 * Factory contract for a parameterless command returned as the non-generic IPiccoloCommand, with
 * no typed result declared.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ResetV1 instead.")]
    public interface ISystemResetCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand CreateCommand();
    }
}
