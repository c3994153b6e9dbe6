using System.Collections.Generic;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// A differential DFU bit stream that rebuilds one nonvolatile memory block of the target update package
    /// from the block of the same incremental ID already in the device.
    /// </summary>
    public class DifferentialDfuNvmBlock
    {
        private const int MinimumSavingInBytes = 256;

        public DifferentialDfuNvmBlock(uint incrementalId, IReadOnlyList<byte> differentialDfuBitStream, INonvolatileMemoryDataBlockAsset targetUpdatePackageNvmFile)
        {
            IncrementalId = incrementalId;
            DifferentialDfuBitStream = differentialDfuBitStream;
            TargetUpdatePackageNvmFile = targetUpdatePackageNvmFile;
        }

        public uint IncrementalId { get; }

        public IReadOnlyList<byte> DifferentialDfuBitStream { get; }

        public INonvolatileMemoryDataBlockAsset TargetUpdatePackageNvmFile { get; }

        public bool GetIsBitstreamAtLeast256BytesSmallerThanTheNonvolatileDataBlockBytes(INonvolatileMemoryDataBlockAsset nvmDataBlock)
        {
            return nvmDataBlock.LengthInBytes - DifferentialDfuBitStream.Count >= MinimumSavingInBytes;
        }
    }
}
