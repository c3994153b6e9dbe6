/*
 * Reads a four-byte GATT error record from the wire into a status and an ATT handle. Writing it
 * back out is not supported.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class BLEGattError :
         AbstractWireTranslator,
         IBLEGattError
    {
        #region Public Properties
        public UInt16 Status { get; private set; }

        public UInt16 AttHandle { get; private set; }

        public override int WireSizeInBytes => 4;
        #endregion

        #region Protected Methods
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Status sits in bytes 0-1 and the handle in bytes 2-3, both read in host byte order.
            // The slice throws if fewer than four bytes follow offset.
            var tmpSlice = buf.Slice(offset, WireSizeInBytes);
            Status = BitConverter.ToUInt16(tmpSlice.Slice(0, sizeof(UInt16)).ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            AttHandle = BitConverter.ToUInt16(tmpSlice.Slice(0, sizeof(UInt16)).ToArray(), 0);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
