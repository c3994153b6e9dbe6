/*
 * Writes one firmware-update parcel and returns DfuErrors. Both the run and the build methods have
 * two overloads: an explicit header type, sequence number, data and an optional CRC, or a ready
 * IDeviceFirmwareUpdateParcel. Unlike the async-write variant, neither overload takes a parcel
 * size.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuWriteParcelV1Command : IIsSupportedCommand 
	{
		Task<DfuErrors> WriteParcelAsync(DfuParcelTypes headerParcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort? crc = null);
        Task<DfuErrors> WriteParcelAsync(PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu.IDeviceFirmwareUpdateParcel parcel);
		IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelTypes headerParcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort? crc = null);
		IPiccoloCommand<DfuErrors> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu.IDeviceFirmwareUpdateParcel parcel);

	}
}
