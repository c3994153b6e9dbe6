/*
 * Holds the PHY settings for one connection as six bytes: a 2-byte handle, a transmit mask byte, a
 * receive mask byte and 2-byte options. It writes them in the same order it reads them, so a round
 * trip restores all four properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;


namespace Zenrovio.DALNOREN.NordicBLE.BLE.GAP
{
    public class GAPPHYParams : AbstractWireTranslator, IGAPPHYParams
    {
        public override int WireSizeInBytes { get; }= 6;
        public ushort ConnHandle { get; set;}
        public BLEGAPPHYMask TxPHYMask { get; set; }
        public BLEGAPPHYMask RxPHYMask { get; set; }
        public BLEGAPLEPHYOptions PHYOpts { get; set; }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset);
            ConnHandle = BitConverter.ToUInt16(rest.ToArray(), 0);
            rest       = rest.Slice(2);
            TxPHYMask  = (BLEGAPPHYMask)rest[0];
            rest       = rest.Slice(1);
            RxPHYMask  = (BLEGAPPHYMask)rest[0];
            rest       = rest.Slice(1);
            // The options are read as a 16-bit value in BitConverter's host byte order and cast to
            // BLEGAPLEPHYOptions without checking that the value is defined.
            PHYOpts    = (BLEGAPLEPHYOptions)BitConverter.ToUInt16(rest.ToArray(), 0);
        }

        /// <summary>
        /// Needs six bytes from offset; it always reports 6 bytes written.
        /// </summary>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            var rest = buf.Slice(offset).Span;
            BitConverter.GetBytes(ConnHandle).CopyTo(rest);
            rest = rest.Slice(2);
            rest[0] = (byte)TxPHYMask;
            rest    = rest.Slice(1);
            rest[0] = (byte)RxPHYMask;
            rest    = rest.Slice(1);
            BitConverter.GetBytes((ushort)PHYOpts).CopyTo(rest);
            return WireSizeInBytes;
        }
    }
}
