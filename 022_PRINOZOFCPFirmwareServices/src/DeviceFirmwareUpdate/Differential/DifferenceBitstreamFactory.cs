using System;
using System.Collections.Generic;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// Refusing stand-in for the differential DFU bitstream factory: the encoding of the difference bitstream that the
    /// aid applies (its copy and insert segments) is not part of this source, so making a difference between two
    /// images throws and the differential update is not offered. The two numbers its callers pass tune the search
    /// for identical runs (IDifferenceBitstreamFactory).
    /// </summary>
    public class DifferenceBitstreamFactory : IDifferenceBitstreamFactory
    {
        public DifferenceBitstreamFactory(ICategorizedLogger log, int? identicalBytesToResynchronize = null, int? minimumIdenticalRunLength = null)
        {
        }

        public IdenticalFirmwareImageBytesAndLength FindFirmwareImageOverlappingRegions(IReadOnlyCollection<byte> sourceImageFileBytes, IReadOnlyCollection<byte> targetImageFileBytes) =>
            throw new NotSupportedException("The differential DFU bitstream encoding is not part of this source.");

        public IReadOnlyList<byte> CreateDifferentialDfuBitstreamFromSequentialBytesAndTargetBytes(IdenticalFirmwareImageBytesAndLength sequentialBytesAndLength, IReadOnlyList<byte> targetImageFileBytes) =>
            throw new NotSupportedException("The differential DFU bitstream encoding is not part of this source.");
    }
}
