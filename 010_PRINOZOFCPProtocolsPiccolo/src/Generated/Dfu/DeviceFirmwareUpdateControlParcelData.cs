/*
 * Data parcel that also carries a control parcel type. It is equal to another parcel only when the
 * other is also a control parcel, the base data and checksum match, and the two control types are
 * the same.
 */
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
	public class DeviceFirmwareUpdateControlParcelData : DeviceFirmwareUpdateParcelData, IDeviceFirmwareUpdateControlParcelData, IDeviceFirmwareUpdateParcelData, IEquatable<IDeviceFirmwareUpdateParcelData>
	{
		public DfuControlParcelsV1 ControlParcelType { get; }
		public DeviceFirmwareUpdateControlParcelData(DfuControlParcelsV1 controlParcelType, IReadOnlyList<byte> parcelData, ushort dataChecksum)
			: base(parcelData, dataChecksum)
		{
			ControlParcelType = controlParcelType;
		}

		public override bool Equals(IDeviceFirmwareUpdateParcelData other)
		{
			return other is IDeviceFirmwareUpdateControlParcelData otherAsControlParcel && base.Equals(otherAsControlParcel) && otherAsControlParcel.ControlParcelType == ControlParcelType;
		}
	}
}
