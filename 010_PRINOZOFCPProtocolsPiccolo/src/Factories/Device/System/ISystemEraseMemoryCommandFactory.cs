/*
 * Factory contract for a command taking a memory identifier, then length before address, unlike
 * the read and check contracts, which put address first; the result is INullResponse.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EraseMemoryV1 instead.")]
    public interface ISystemEraseMemoryCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<INullResponse> CreateCommand(MemoryIdentifier memory, UInt32 length, UInt32 address);
    }
}
