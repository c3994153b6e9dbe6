/*
 * Factory contract for a command reading a memory identifier at an unsigned address; the length
 * here is a signed int, and the result is a byte array.
 */
using System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReadMemoryV1 instead.")]
    public interface ISystemReadMemoryCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        IPiccoloCommand<byte[]> CreateCommand(MemoryIdentifier memory, uint address, int length);
    }
}
