/*
 * Command contract that returns a 32-bit checksum over countOfBytesToChecksum bytes of nonvolatile
 * memory, starting at the given start address in the memory space chosen by its identifier.
 */
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade
{
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.HashNvmBlockV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand : IHasCommandCode, IHasCapabilityBit
    {
        Task<uint> GetNonvolatileMemoryBlockChecksumAsync(int memorySpaceIdentifier, uint countOfBytesToChecksum, uint startAddressInTargetMemorySpace);
    }
}
