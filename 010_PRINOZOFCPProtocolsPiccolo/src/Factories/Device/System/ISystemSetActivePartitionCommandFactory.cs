/*
 * Factory contract for a command taking one BootPartition value and yielding INullResponse;
 * BootPartition is the same type the reboot contract accepts.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetBootPartitionV1 instead.")]
    public interface ISystemSetActivePartitionCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(BootPartition partition);
    }
}
