/*
 * Factory contract for a command built from a BootMode and a BootPartition, both taken from the
 * Commands.Device.System namespace, yielding an INullResponse result.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.RebootV1 instead.")]
    public interface ISystemRebootCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(BootMode bootMode, BootPartition bootPartition);
    }
}
