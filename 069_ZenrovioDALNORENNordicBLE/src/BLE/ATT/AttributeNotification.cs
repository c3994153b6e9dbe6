/*
 * Decodes a notification or indication event from the dongle into an attribute handle, a
 * connection handle, an indication flag and a payload copy. The field values are read in order as
 * 16-bit values, and each read moves the span forward two bytes. The constructor that takes a
 * command parses that command's Store straight away, while the parameterless constructor leaves
 * everything zero or false. Serialization throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;

using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.ATT
{
	/// <summary>Implementation of "ble_gap_notify_rx_event" event structure.</summary>
	public class AttributeNotification : AbstractWireTranslator, IAttributeNotification
	{
		private byte[] _payload;
		/// <inheritdoc/>
		public override int WireSizeInBytes => (12 + (this._payload?.Length ?? 0));
		/// <inheritdoc/>
		public ushort AttrHandle { get; set; }
		/// <inheritdoc/>
		public ushort ConnHandle { get; set; }
		/// <inheritdoc/>
		public bool Indication { get; set; }
		/// <inheritdoc/>
		public ReadOnlySpan<byte> Payload => this._payload;

		public AttributeNotification()
			: this(null)
		{ }

		public AttributeNotification(INordicVCPCommand resp)
		{
			this.AttrHandle = 0;
			this.ConnHandle = 0;
			this.Indication = false;
			if (resp != null)
			{
				this.FillFromBufferImpl(resp.Store.Span);
			}
		}


		protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
		{
			var span = buf.Slice(offset);
			// BitConverter reads in the host's byte order, and ToArray is needed because this
			// overload takes an array.
			this.AttrHandle = BitConverter.ToUInt16(span.Slice(0, 2).ToArray(), 0);
			span = span.Slice(2);
			this.ConnHandle = BitConverter.ToUInt16(span.Slice(0, 2).ToArray(), 0);
			span = span.Slice(2);
			// Any nonzero value counts as an indication, so bytes 01 00 and 00 01 both give true.
			this.Indication = BitConverter.ToUInt16(span.Slice(0, 2).ToArray(), 0) > 0;
			span = span.Slice(2);
			var len = BitConverter.ToUInt16(span.Slice(0, 2).ToArray(), 0);

			span = span.Slice(2);
			// With a zero length nothing is allocated, so a fresh object keeps a null payload and
			// Payload returns an empty span.
			if (len > 0)
			{
				this._payload = new byte[len];
				// Copies exactly the stated number of bytes after the header into the payload.
				span.Slice(0, len).CopyTo(this._payload.AsSpan());
			}
		}
		
		protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
		{
			throw new NotImplementedException("Don't need to serialize notification reports.");
		}
	}
}
