/*
 * Writes one firmware-update parcel: size and type enums, a 32-bit sequence number, the data bytes
 * and a 16-bit CRC, answered with a DfuErrors code.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IInternalDfuWriteParcelV1Command : IIsSupportedCommand
    {
        Task<DfuErrors> WriteParcelAsync(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc);
        
        IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc);
    }
}
