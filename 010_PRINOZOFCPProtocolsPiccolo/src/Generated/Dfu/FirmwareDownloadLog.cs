/*
 * Describes the image segments recorded for a firmware download and the size rules for DFU
 * parcels. ImageSegmentLogFileRecord is a value-equal record of one segment's id, address, length,
 * checksum, target memory and optional paging layout. PagedMemoryAttributes checks a page size
 * against its header size. ParcelDataByteLength helpers pick the smallest parcel size class that
 * fits a payload and reject undefined or None size values.
 */
using System;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu
{
	public class ImageSegmentLogFileRecord : IEquatable<ImageSegmentLogFileRecord>
	{
		public Int32 Id { get; }
		public UInt32 Address { get; }
		public Int32 Length { get; }
		public Int32 IncrementalDfuChecksum { get; }
		public MemoryTargetIdsV1 TargetMemorySpace { get; }
		public PagedMemoryAttributes? PagedMemoryAttributes { get; }

		public ImageSegmentLogFileRecord(Int32 id, UInt32 address, Int32 length, Int32 checksum, MemoryTargetIdsV1 targetMemorySpace, PagedMemoryAttributes? pagedMemoryAttributes = null)
		{
			Id = id;
			Address = address;
			Length = length;
			IncrementalDfuChecksum = checksum;
			TargetMemorySpace = targetMemorySpace;
			PagedMemoryAttributes = pagedMemoryAttributes;
		}

		public override Boolean Equals(Object? obj)
		{
			return obj is ImageSegmentLogFileRecord other && Equals(other);
		}

		public Boolean Equals(ImageSegmentLogFileRecord? other)
		{
			// The optional paging layouts must be both absent, or both present and equal by record
			// value.
			return other != null
				&& Id == other.Id
				&& Address == other.Address
				&& Length == other.Length
				&& IncrementalDfuChecksum == other.IncrementalDfuChecksum
				&& TargetMemorySpace == other.TargetMemorySpace
				&& (PagedMemoryAttributes == null) == (other.PagedMemoryAttributes == null)
				&& (PagedMemoryAttributes?.Equals(other.PagedMemoryAttributes) ?? true);
		}

		public override Int32 GetHashCode()
		{
			// Combines all six members that Equals compares, with an absent layout contributing 0,
			// so equal records hash alike.
			int hashCode = -1293921399;
			hashCode = hashCode * -1521134295 + Id.GetHashCode();
			hashCode = hashCode * -1521134295 + Address.GetHashCode();
			hashCode = hashCode * -1521134295 + Length.GetHashCode();
			hashCode = hashCode * -1521134295 + IncrementalDfuChecksum.GetHashCode();
			hashCode = hashCode * -1521134295 + TargetMemorySpace.GetHashCode();
			hashCode = hashCode * -1521134295 + (PagedMemoryAttributes?.GetHashCode() ?? 0);
			return hashCode;
		}
	}

	public record PagedMemoryAttributes
	{
		/// <summary>
		/// The bounds passed are 1 to Int32.MaxValue for the page size and 0 to one less than the
		/// page size for the header. For example, a 256-byte page gives the header an upper bound
		/// of 255.
		/// </summary>
		public PagedMemoryAttributes(Int32 pageSizeInBytes, Int32 pageHeaderStructureSizeInBytes)
		{
			PageSizeInBytes = pageSizeInBytes.ThrowIfOutOfBounds(nameof(pageSizeInBytes), 1, Int32.MaxValue);
			PageHeaderStructureSizeInBytes = pageHeaderStructureSizeInBytes.ThrowIfOutOfBounds(nameof(pageHeaderStructureSizeInBytes), 0, pageSizeInBytes - 1);
		}

		/// <summary>
		/// The page size in bytes.
		/// </summary>
		public Int32 PageSizeInBytes { get; init; }

		/// <summary>
		/// The the portion of a page <see cref="PageSizeInBytes"/> which holds context data other than the memory contents. The memory contents are <see cref="PageSizeInBytes"/>-<see cref="PageHeaderStructureSizeInBytes"/> length.
		/// </summary>
		public Int32 PageHeaderStructureSizeInBytes { get; init; }
	}
	
	public static class PagedMemoryAttributesExtensions
	{
		/// <summary>
		/// Two absent layouts are compatible, one absent and one present are not, and two present
		/// layouts must be record-equal.
		/// </summary>
		public static Boolean GetArePagedMemoryAttributesCompatible(this PagedMemoryAttributes? left, PagedMemoryAttributes? right)
		{
			if ((left == null) != (right == null))
				{ return false; }
			else if (left == null)
				{ return true; }

			return left.Equals(right);
		}
	}
	
	public static class ParcelDataByteLengthExtensions
	{
		public static ParcelDataByteLength GetMinimumParcelDataLengthRequiredForPayload(Int32 parcelContentPayloadLength)
		{
			// Bounds the length to 0 through 256, then returns the smallest size class that covers
			// it. For example, 0 to 16 gives Sixteen, 17 gives ThirtyTwo, 100 gives
			// OneTwentyEight, and 129 or more gives TwoFiftySix.
			parcelContentPayloadLength.ThrowIfOutOfBounds(nameof(parcelContentPayloadLength), 0, 256);

			ParcelDataByteLength retVal;
			if (parcelContentPayloadLength <= 16)
				{ retVal = ParcelDataByteLength.Sixteen; }
			else if (parcelContentPayloadLength <= 32)
				{ retVal = ParcelDataByteLength.ThirtyTwo; }
			else if (parcelContentPayloadLength <= 64)
				{ retVal = ParcelDataByteLength.SixtyFour; }
			else if (parcelContentPayloadLength <= 128)
				{ retVal = ParcelDataByteLength.OneTwentyEight; }
			else
				{ retVal = ParcelDataByteLength.TwoFiftySix; }

			return retVal;
		}
		
		public static ParcelDataByteLength ThrowIfNotDefined(this ParcelDataByteLength parcelDataByteLength, String? additionalDetailsToLogOrThrow = null, ICategorizedLogger? optionalLogger = null, Boolean treatNoneAsUndefined = true)
		{
			// A value with no named member always fails, and None also fails unless
			// treatNoneAsUndefined is false. The message gets the optional details and ': ' in
			// front and is logged as an error when a logger is given. A valid value is returned so
			// calls can be chained.
			if (!Enum.IsDefined(typeof(ParcelDataByteLength), parcelDataByteLength) || (parcelDataByteLength == ParcelDataByteLength.None && treatNoneAsUndefined))
			{
				String message = $"{parcelDataByteLength} is not a defined (or non-zero) {nameof(ParcelDataByteLength)} enumerator.";
				// Room for the details plus two separator characters is reserved only when the
				// details are non-empty, matching the branch below.
				StringBuilder builder = new StringBuilder(((additionalDetailsToLogOrThrow != null && additionalDetailsToLogOrThrow.Length > 0) ? additionalDetailsToLogOrThrow.Length + 2 : 0) + message.Length);
				if (!String.IsNullOrEmpty(additionalDetailsToLogOrThrow))
				{
					builder.Append(additionalDetailsToLogOrThrow);
					builder.Append($": ");
				}
				
				builder.Append(message);
				if (optionalLogger != null)
					{ optionalLogger.Error(builder.ToString()); }

				throw new ArgumentOutOfRangeException(nameof(parcelDataByteLength), builder.ToString());
			}

			return parcelDataByteLength;
		}
	}
}
