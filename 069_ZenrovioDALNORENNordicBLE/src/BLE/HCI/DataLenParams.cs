/*
 * Converts a fixed six-byte record to and from three unsigned 16-bit fields, ConnHandle, TxOctects
 * and TxTime, placed back to back in that order. Both directions use BitConverter, so each value
 * is in host byte order, and reading and writing walk the same offsets.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;
using System.Collections.Generic;
using System.Text;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.HCI
{
    /// <inheritdoc/>
    public class DataLenParams : AbstractWireTranslator, IDataLenParams
    {
        /// <inheritdoc/>
        public override int WireSizeInBytes => 6;

        /// <inheritdoc/>
        public ushort ConnHandle { get; set; }
        /// <inheritdoc/>
        public ushort TxOctects { get; set; }
        /// <inheritdoc/>
        public ushort TxTime { get; set; }

        /// <inheritdoc/>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Each field takes two bytes and the slice then moves past them, so the fields sit at
            // offsets 0, 2 and 4 from offset.
            var transBuf = buf.Slice(offset);
            this.ConnHandle = BitConverter.ToUInt16(transBuf.ToArray(), 0);
            transBuf = transBuf.Slice(2);
            this.TxOctects = BitConverter.ToUInt16(transBuf.ToArray(), 0);
            transBuf = transBuf.Slice(2);
            this.TxTime = BitConverter.ToUInt16(transBuf.ToArray(), 0);
        }

        /// <inheritdoc/>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            buf = buf.Slice(offset);
            BitConverter.GetBytes(this.ConnHandle).CopyTo(buf);
            buf = buf.Slice(2);
            BitConverter.GetBytes(this.TxOctects).CopyTo(buf);
            buf = buf.Slice(2);
            BitConverter.GetBytes(TxTime).CopyTo(buf);
            return this.WireSizeInBytes;
        }
    }
}
