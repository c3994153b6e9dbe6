/*
 * Factory contract for a command taking source and target memory identifiers, an address in each,
 * and one shared length, yielding INullResponse. Arguments run source before target throughout.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CopyMemoryV1 instead.")]
    public interface ISystemCopyMemoryCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(MemoryIdentifier source, MemoryIdentifier target, uint sourceAddress, uint targetAddress, uint length);
    }
}
