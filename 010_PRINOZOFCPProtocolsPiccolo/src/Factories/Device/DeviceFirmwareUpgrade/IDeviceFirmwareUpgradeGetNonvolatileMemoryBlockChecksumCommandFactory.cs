/*
 * Declares an obsolete factory contract for a command that returns a uint checksum over a block of
 * one memory space.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;


namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.HashNvmBlockV1 instead.")]
    public interface IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory : IHasCommandCode, IHasCapabilityBit
    {
        /// <summary>
        /// The byte count comes before the start address, and both are uint, so swapping them still
        /// compiles.
        /// </summary>
        IPiccoloCommand<uint> CreateCommand(int     memorySpaceIdentifier
                                          , uint    countOfBytesToChecksum
                                          , uint    startAddressInTargetMemorySpace);
    }
}
