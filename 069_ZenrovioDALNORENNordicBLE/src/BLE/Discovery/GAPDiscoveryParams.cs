/*
 * Holds scan parameters and writes them into a 6-byte wire block. Interval, window and filter
 * policy go in as host-order integers, followed by one byte that packs the limited, passive and
 * duplicate-filter flags. It only writes, so reading it back from a buffer throws.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.Discovery
{
	public class GAPDiscoveryParams : AbstractWireTranslator , IGAPDiscoveryParams
	{
		#region fields - fields which serialize into their correct offsets

		/// <summary>
		/// Each flag is kept as 1 or 0 so it can be masked straight into the packed byte. All three
		/// start at 1, so a new instance reads as true for each.
		/// </summary>
		protected byte limited = 1;
		protected byte passive = 1;
		protected byte filter_duplicates = 1;

		const int s_itLvlOffset = 0;
		const int s_windowOffset = 2;
		const int s_filterPolicyOffset = 4;
		const int s_limitedPassiveDupesOffset = 5;

		#endregion

		#region Properties
		public UInt16 ITLvl { get; set; }
		public UInt16 Window { get; set; }
		public byte FilterPolicy { get; set; }

		public bool Limited
		{
			get
			{
				return limited == 1;
			}
			set
			{
				if( value )
					limited = 1;
				else
					limited = 0;
			}
		}

		public bool Passive
		{
			get
			{
				return passive == 1;
			}
			set
			{
				if( value )
					passive = 1;
				else
					passive = 0;
			}
		}

		public bool FilterDuplicates
		{
			get
			{
				return filter_duplicates == 1;
			}
			set
			{
				if( value )
					filter_duplicates = 1;
				else
					filter_duplicates = 0;
			}
		}

		public override int WireSizeInBytes => 6;
		#endregion

		protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0 )
		{
			Span<byte> span = buf.Span.Slice(offset);
			Span<byte> itlvl = span.Slice(s_itLvlOffset);
			BitConverter.GetBytes(ITLvl).CopyTo(itlvl);
			Span<byte> window = span.Slice(s_windowOffset);
			BitConverter.GetBytes(Window).CopyTo(window);
			Span<byte> filt = span.Slice(s_filterPolicyOffset);
			// The short writes two bytes, at offsets 4 and 5. The flag byte written next
			// overwrites offset 5, so this write must come first.
			BitConverter.GetBytes((short)FilterPolicy).CopyTo(filt);
			Span<byte> cmd = span.Slice(s_limitedPassiveDupesOffset);
			// Bit 0 is limited, bit 1 passive and bit 2 duplicate filtering. With the defaults
			// this is 0x07; with Passive false it is 0x05.
			cmd[0] = (byte)(limited & 0x1 | ((passive & 0x1) << 1) | ((filter_duplicates & 0x1) << 2));
			return WireSizeInBytes;
		}

		protected override void FillFromBufferImpl( ReadOnlySpan<byte> buf, int offset = 0 )
		{
			throw new NotImplementedException($"{typeof(GAPDiscoveryParams)} doesn't need to be serialized from a wire structure.");
		}
	}
}
