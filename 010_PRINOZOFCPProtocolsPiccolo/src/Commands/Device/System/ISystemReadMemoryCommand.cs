/*
 * Declares an obsolete async memory read. Given a MemoryIdentifier, an unsigned 32-bit start
 * address and a signed length, it returns a byte array.
 */
using PRINOZO.Common.Parameters.MemoryModel;

using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.ReadMemoryV1 instead.")]
    public interface ISystemReadMemoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<byte[]> ReadFromMemoryAsync(MemoryIdentifier memory, uint address, int length);
    }
}
