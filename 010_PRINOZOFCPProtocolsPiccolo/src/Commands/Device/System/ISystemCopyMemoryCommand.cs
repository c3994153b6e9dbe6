/*
 * Contract for copying a range from one memory to another, or within one memory.
 */
using System.Threading.Tasks;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.System
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.CopyMemoryV1 instead.")]
    public interface ISystemCopyMemoryCommand : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The order is source, target, sourceAddress, targetAddress, length. Both addresses are
        /// uint, so swapping them still compiles.
        /// </summary>
        Task CopyDataAsync(
           MemoryIdentifier source,
           MemoryIdentifier target,
           uint sourceAddress,
           uint targetAddress,
           uint length);
    }
}
