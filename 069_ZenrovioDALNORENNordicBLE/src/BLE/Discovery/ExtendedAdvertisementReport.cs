using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Discovery
{
	public class ExtendedAdvertisementReport : AbstractWireTranslator , IPeriphDiscoveryScan
	{
		#region Fields - corresponds to serialized data, do not modify/rename
		public byte Props;
		public byte DataStatus;
		public byte LegacyEventType;
		#endregion
		// fields below here should be "derived" from serialized data

		private bool isLegacy;                                                                                      // Indicates whether advertising event type is a legacy event type or generic ble5 event type
		private bool isConn;                                                                                        // Indicates connectable advertising events.
		private bool isScan;                                                                                        // Indicates scannable advertising events.
		private bool isDir;                                                                                         // Indicates directed advertising events.
		private bool isRsp;                                                                                         // Indicates scan response being sent in response to a scan request.	
		private bool isDataComplete;                                                                                // The advertising events data is complete

		public IBLEAddr Address { get; set; }                                                                       // Advertising or Scan Repsonse Address
		public IBLEAddr DirectedAddress { get; set; }                                                               // Directed Address. If not advertising connectable or directed, will have .None address.

		public AdvertisingPDUType AdvertiseType { get; set; }
		public DateTimeOffset ReceivedTimestamp { get; set; }
		public IReadOnlyList<byte> AdvertisingData => _advData;

		public bool IsExtendedAdvertisement => true;

		private List<byte> _advData;

		public sbyte RSSI { get; set; }
		public sbyte TxPower;

		public byte SID;
		public byte PrimPHY;
		public byte SecPHY;
		public ushort PeriodicAdvItLvl;
		public override int WireSizeInBytes => 32;

		public ExtendedAdvertisementReport( INordicVCPCommand cmd )
		{
			ReceivedTimestamp = DateTime.UtcNow;
			FillFromBuffer( cmd.Store, 0 );
		}

		protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0 )
		{
			ReadOnlySpan<byte> span = buf.Slice( offset );

			// event info
			Props = span[0];
			DataStatus = span[1];
			LegacyEventType = span[2];
			// Bit 4 marks a legacy event; the connectable, scannable, directed and response flags
			// are decoded only when it is clear.
			isLegacy = ( span[0] & 0x10 ) == 0x10;
			if( !isLegacy )
			{
				if( ( 0x01 & span[0] ) == 0x01 ) //bit 0
					isConn = true;

				if( ( 0x04 & span[0] ) == 0x04 ) //bit 2
					isDir = true;

				if( ( 0x02 & span[0] ) == 0x02 ) //bit 1
					isScan = true;

				if( ( 0x08 & span[0] ) == 0x08 ) //bit 3
					isRsp = true;
			}

			// Address
			Address = new BLEAddr();
			Address.FillFromBuffer( span, 3 );
			// After the three event bytes and seven-byte address, RSSI sits at index 0.
			span = span.Slice( 3 + 7 );

			// rssi
			RSSI = (sbyte)span[0];
			TxPower = (sbyte)span[1];

			// AdvertisingDID
			SID = span[2];

			// Phy
			PrimPHY = span[3];
			SecPHY = span[4];
			// Six bytes cover RSSI, TX power, SID, two PHY bytes and one more byte.
			span = span.Slice( 6 );

			// Read in machine byte order from the first two bytes; the data length follows at
			// index 2.
			PeriodicAdvItLvl = BitConverter.ToUInt16( span.ToArray(), 0 );

			byte dataLength = span[2];
			span = span.Slice( 4 );
			// Eight bytes in all are skipped: interval, length byte, one more byte and four
			// reserved bytes.
			span = span.Slice( 4 ); // slice 4 reserved bytes

			try
			{
				// Directed address
				DirectedAddress = new BLEAddr();
				DirectedAddress.FillFromBuffer( span, 0 );
			}catch
			{
				DirectedAddress = BLEAddr.None;
			}
			// Eight bytes are skipped for the directed address although it is seven bytes long.
			span = span.Slice( 8 );

			// When the remaining length differs from the declared one, the data is logged and left
			// null rather than truncated.
			if( span.Length != dataLength )
			{
				Log.LogWarning( $"Received malformed extended advertisement structure, adv data len expected: {dataLength}, received: {span.Length}" );
				Log.LogDebug( $"Entire structure: {buf.ToArray()}" );
			}
			else if( dataLength > 0 )
			{
				// Zero-length data also leaves AdvertisingData null.
				_advData = new List<byte>( dataLength );
				_advData.AddRange( span.ToArray() );
			}
		}

		protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0 )
		{
			throw new NotImplementedException( $"{typeof(ExtendedAdvertisementReport)} doesn't need to support FillToBuffer." );
		}
	}
}
