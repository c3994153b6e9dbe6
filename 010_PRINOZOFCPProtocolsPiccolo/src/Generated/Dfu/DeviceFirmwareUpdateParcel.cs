/*
 * Pairs a parcel header with its data and checksum, and both parts must match for equality.
 * ToString renders one comma-separated line: sequence number, parcel type, the control type or
 * NvmData for plain data, declared size, data as hex, and checksum.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
	public class DeviceFirmwareUpdateParcel : IDeviceFirmwareUpdateParcel, IEquatable<IDeviceFirmwareUpdateParcel>
	{
		public IDeviceFirmwareUpdateParcelHeader Header { get; }
		public IDeviceFirmwareUpdateParcelData ParcelDataAndChecksum { get; }

		public DeviceFirmwareUpdateParcel(IDeviceFirmwareUpdateParcelHeader header, IDeviceFirmwareUpdateParcelData parcelData)
		{
			Header = header;
			ParcelDataAndChecksum = parcelData;
		}

		public bool Equals(IDeviceFirmwareUpdateParcel? other)
		{
			if (other == null)
				{ return false; }

			return Header.Equals(other.Header) && ParcelDataAndChecksum.Equals(other.ParcelDataAndChecksum);
		}

		public override String ToString()
		{
			// This label applies to any parcel whose data is not a control parcel.
			String type = "NvmData";
			if (ParcelDataAndChecksum is IDeviceFirmwareUpdateControlParcelData controlParcel)
				{ type = controlParcel.ControlParcelType.ToString(); }

			return $"{Header.SequenceNumber}, {Header.DfuParcelTypes}, {type}, {Header.DataParcelSize}, {ParcelDataAndChecksum.ParcelData.ToHexString()}, {ParcelDataAndChecksum.DataChecksum}";
		}
	}
}
