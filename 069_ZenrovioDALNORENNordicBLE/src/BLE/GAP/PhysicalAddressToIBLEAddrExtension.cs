using System.Net.NetworkInformation;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
	public static class PhysicalAddressToIBLEAddrExtension
	{
			public static IBLEAddr ToBLEAddr(this PhysicalAddress address, AddressType type)
			{
				return new BLEAddr()
				{
					PhysicalAddress = address,
					AddrType = type,
				};
			}

			public static IBLEAddr ToPublicBLEAddr(this PhysicalAddress address)
			{
				return new BLEAddr()
				{
					PhysicalAddress = address,
					AddrType = AddressType.Public,
				};
			}

			// conveniently provide access to the address bytes
			public static byte[] GetAddressBytes(this IBLEAddr address)
			{
				return address.PhysicalAddress.GetAddressBytes();
			}

			public static bool GetIsEmptyAddress( this IBLEAddr addr )
			{
				// True only when every address byte is zero; the type byte is not considered.
				return addr.ToUnsignedLong() == 0;
			}

			public static ulong ToUnsignedLong( this IBLEAddr address )
			{
				// The first byte becomes the most significant; for example 11-22-33-44-55-66
				// yields 0x112233445566.
				byte[] barray = address.PhysicalAddress.GetAddressBytes();
				ulong ret = 0;

				// Only six-byte addresses fit in this form; a longer address would shift bytes
				// past 64 bits.
				for( int i = barray.Length - 1; i >= 0; i-- )
				{
					// shift the last byte over all the way, shift second to last byte over one to the left one by one, and so on
					ret += (ulong)barray[i] << (barray.Length - 1 - i) * 8;
				}

				return ret;
			}
	}

}
