/*
 * Declares an obsolete async command that selects the active partition from a BootPartition value
 * and returns no data.
 */
using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.SetBootPartitionV1 instead.")]
    public interface ISystemSetActivePartitionCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task SetActivePartitionAsync(BootPartition partition);
    }
}
