/*
 * Holds a parcel header: declared data size, parcel type and sequence number. Equality needs all
 * three to match, so two headers differing only in sequence number are unequal. Equals is virtual,
 * so a derived header can add fields to the comparison.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
	public class DeviceFirmwareUpdateParcelHeader : IDeviceFirmwareUpdateParcelHeader, IEquatable<IDeviceFirmwareUpdateParcelHeader>
	{
		public ParcelDataByteLength DataParcelSize { get; }
		public DfuParcelTypes DfuParcelTypes { get; }
		public Int32 SequenceNumber { get; }

		public DeviceFirmwareUpdateParcelHeader(ParcelDataByteLength parcelPayloadByteLength, DfuParcelTypes parcelType, Int32 sequenceNumber)
		{
			DataParcelSize = parcelPayloadByteLength;
			DfuParcelTypes = parcelType;
			SequenceNumber = sequenceNumber;
		}

		public virtual bool Equals(IDeviceFirmwareUpdateParcelHeader? other)
		{
			if (other == null)
				{ return false; }
			
			return DataParcelSize == other.DataParcelSize && DfuParcelTypes == other.DfuParcelTypes && SequenceNumber == other.SequenceNumber;
		}
	}
}
