/*
 * Parses a received legacy advertisement report from a serial command's payload into PDU type,
 * address, RSSI and directed address. It only reads, so writing it back to a buffer throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Discovery
{
	public class AdvertisementReport : AbstractWireTranslator , IPeriphDiscoveryScan
	{
		public IBLEAddr Address { get; set; }
		public IBLEAddr DirectedAddress { get; set; }
		public AdvertisingPDUType AdvertiseType { get; set; }
		public DateTimeOffset ReceivedTimestamp { get; set; }
		public int AdvertisingDataLen { get; set; }
		public IReadOnlyList<byte> AdvertisingData { get; set; }
		public sbyte RSSI { get; set; }
		public override int WireSizeInBytes => 24;
		public bool IsExtendedAdvertisement => false;

		public AdvertisementReport()
		{
		}

		public AdvertisementReport( INordicVCPCommand cmd )
		{
			// The UTC timestamp is taken before parsing, so it marks when the command was turned
			// into a report.
			ReceivedTimestamp = DateTime.UtcNow;
			FillFromBuffer( cmd.Store, 0 );
		}

		protected override int FillToBufferImpl( Memory<byte> buf, int offset = 0 )
		{
			throw new NotImplementedException( $"{typeof(AdvertisementReport)} doesn't support FillToBuffer, we only need to receive these." );
		}

		protected override void FillFromBufferImpl( ReadOnlySpan<byte> buf, int offset = 0 )
		{
			ReadOnlySpan<byte> span = buf.Slice( offset );

			AdvertiseType = ( AdvertisingPDUType )span[0];
			AdvertisingDataLen = span[1];

			Address = new BLEAddr();
			Address.FillFromBuffer( span, 2 );

			// Skips the type byte, the length byte and the 7-byte address, so RSSI is read from
			// payload offset 9.
			span = span.Slice( 2 + 7 );
			RSSI = ( sbyte )span[0];

			span = span.Slice( 3 ); // skip rssi, reserved for future
			span = span.Slice( 4 ); // skip access address

			// After the 3 and 4 skipped bytes, the directed address starts at payload offset 16
			// and is read as another 7-byte address.
			DirectedAddress = new BLEAddr();
			DirectedAddress.FillFromBuffer( span, 0 );
		}
	}
}
