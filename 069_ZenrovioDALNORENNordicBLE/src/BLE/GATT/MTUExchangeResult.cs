/*
 * Reads the eight-byte result of an MTU exchange: status, ATT handle, connection handle and MTU.
 * Each is a two-byte value in host byte order. Writing it is not supported.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class MTUExchangeResult :
        AbstractWireTranslator,
        IMTUExchangeResult
    {
        public override int WireSizeInBytes => 8;

        public ushort Status { get; set; }

        public ushort AttHandle { get; set; }

        public ushort ConnHandle { get; set; }

        public ushort MTU { get; set; }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            ReadOnlySpan<byte> tmpSlice = buf.Slice(offset);
            // Each ToUInt16 takes the first two bytes of the current slice, which then advances by
            // two. So the fields sit at bytes 0, 2, 4 and 6 after offset.
            Status = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            AttHandle = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            ConnHandle = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            MTU = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException($"Don't need to serialize {typeof(MTUExchangeResult)}");
        }
    }

}
