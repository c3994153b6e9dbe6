/*
 * Holds a parcel's raw bytes together with the checksum sent with them. Equality requires the same
 * length, the same bytes in order and the same checksum; the count check comes first, so parcels
 * of different lengths fail before any byte is compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
	public class DeviceFirmwareUpdateParcelData : IDeviceFirmwareUpdateParcelData, IEquatable<IDeviceFirmwareUpdateParcelData>
	{
		public IReadOnlyList<byte> ParcelData { get; }
		public ushort DataChecksum { get; }

		public DeviceFirmwareUpdateParcelData(IReadOnlyList<byte> parcelData, ushort dataChecksum)
		{
			ParcelData = parcelData.ThrowIfNull(nameof(parcelData));
			DataChecksum = dataChecksum;
		}

		public virtual bool Equals(IDeviceFirmwareUpdateParcelData? other)
		{
			if (other == null)
				{ return false; }

			return ParcelData?.Count == other.ParcelData?.Count && ParcelData.SequenceEqual(other.ParcelData!) && DataChecksum == other.DataChecksum;
		}
	}
}
