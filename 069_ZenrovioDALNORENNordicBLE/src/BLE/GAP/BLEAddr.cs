/*
 * Represents a device address as a type plus six address bytes and converts it to and from a
 * 7-byte wire form that stores the address bytes in reverse order. Equality and hashing use both
 * the type and the bytes, so two instances for the same device match as dictionary keys.
 */
using System;
using System.Net.NetworkInformation;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	public class BLEAddr : AbstractWireTranslator, IBLEAddr
	{
		public static IBLEAddr None { get; } = new BLEAddr() { PhysicalAddress = PhysicalAddress.None, AddrType = AddressType.Public };

		public AddressType AddrType { get; set; }
		public PhysicalAddress PhysicalAddress { get; set; }

		public override int WireSizeInBytes => 7; // 6 for addr + 1 byte for type

		protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
		{
			ReadOnlySpan<byte> span = buf.Slice(offset);

			// An undefined type byte throws ArgumentOutOfRangeException before any property is
			// set.
			if (!Enum.IsDefined(typeof(AddressType), span[0]))
				throw new ArgumentOutOfRangeException(string.Format("{0} has an invalid {1} value of {2}", nameof(buf), typeof(AddressType), span[0]));

			AddrType = (AddressType)(span[0]);
			span = span.Slice(1, 6);
			byte[] barray = span.ToArray();
			// For example, wire bytes 66 55 44 33 22 11 become address bytes 11 22 33 44 55 66.
			Array.Reverse( barray ); // the GAP API uses a little endian address representation.
			PhysicalAddress = new PhysicalAddress( barray );
		}

		protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
		{
			Span<byte> span = buf.Span.Slice(offset);
			span[0] = (byte)AddrType;
			span = span.Slice( 1, 6 );
			PhysicalAddress.GetAddressBytes().CopyTo( span );
			// Only the six address bytes are reversed in place; the type byte at offset 0 lies
			// outside this slice.
			span.Reverse(); // the GAP API uses a little endian address representation.
			return WireSizeInBytes;
		}

		public override int GetHashCode()
		{
			// With a null address only the type is mixed in, which gives 5381 * 33 + type.
			int hash = 5381;
			if (PhysicalAddress != null)
			{
				unchecked
				{
					// djb2 hash
					foreach (byte b in PhysicalAddress.GetAddressBytes())
						hash = ((hash << 5) + hash) + b; /* hash * 33 + b */
				}
			}

			hash = hash * 33 + (byte)AddrType;
			return hash;
		}

		public override bool Equals(object obj)
		{
			var bobj = obj as BLEAddr;

			if (bobj == null)
				return false;

			if ( bobj.AddrType != AddrType )
				return false;

			return bobj.GetAddressBytes().AsSpan().SequenceEqual(this.GetAddressBytes());
		}

		public override string ToString()
		{
			return $"{PhysicalAddress}, Type: {AddrType}";
		}
	}
}
