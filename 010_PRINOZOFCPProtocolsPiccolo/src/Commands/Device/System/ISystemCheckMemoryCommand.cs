/*
 * Contract for having the device compute a 16-bit checksum over a range in one memory.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CheckMemoryV1 instead.")]
    public interface ISystemCheckMemoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The argument order is memory, address, length, which differs from
        /// ISystemEraseMemoryCommand.
        /// </summary>
        Task<ushort> CalculateChecksumOfMemoryAsync(MemoryIdentifier memory, uint address, uint length);
    }
}
