/*
 * Writes one firmware-update parcel and yields a DfuErrors result. A command can be built from an
 * IDeviceFirmwareUpdateParcel or from an explicit size, type, sequence number, data and CRC. Only
 * the explicit form has a matching WriteParcelAsyncAsync method.
 */
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	public interface IDfuWriteParcelAsyncV1Command : IIsSupportedCommand 
	{
		IPiccoloCommand<DfuErrors> CreateCommand(PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu.IDeviceFirmwareUpdateParcel parcel);
		Task<DfuErrors> WriteParcelAsyncAsync(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc);
		IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc);
		

	}
}
