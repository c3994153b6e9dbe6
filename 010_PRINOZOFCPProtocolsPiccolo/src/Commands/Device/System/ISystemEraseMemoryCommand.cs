/*
 * Contract for erasing a range in one memory. It returns an INullResponse instead of a bare Task.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.EraseMemoryV1 instead.")]
    public interface ISystemEraseMemoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The argument order is memory, length, address, the reverse of
        /// ISystemCheckMemoryCommand's address then length.
        /// </summary>
        Task<INullResponse> EraseMemoryAsync(
            MemoryIdentifier memory,
            uint length,
            uint address);
    }
}
