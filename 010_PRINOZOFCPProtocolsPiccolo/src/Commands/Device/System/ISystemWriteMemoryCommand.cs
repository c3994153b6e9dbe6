/*
 * Declares an obsolete async memory write. It takes a MemoryIdentifier, an unsigned 32-bit start
 * address and a read-only byte list to write.
 */
using PRINOZO.Common.Parameters.MemoryModel;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteMemoryV1 instead.")]
    public interface ISystemWriteMemoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task WriteDataToMemoryAsync(MemoryIdentifier memory, uint address, IReadOnlyList<byte> data);
    }
}
