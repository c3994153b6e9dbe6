/*
 * Serializes a write request for one ATT attribute: a six-byte header followed by the attribute's
 * own wire bytes. The constructor validates the flags and size and fixes the total length.
 * FillToBufferImpl then checks the target buffer against that length. Reading from the wire is not
 * supported.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTAttrWriteParamSingle :
         AbstractWireTranslator,
         IGATTAttrWriteParamSingle
    {
        #region Private Fields
        private const int s_prePayloadByteLen = 6;

        private int _wireSizeInBytes;
        #endregion
        public override int WireSizeInBytes => _wireSizeInBytes;

        public bool LongWrite { get; set; }

        public bool NoResp { get; set; }

        public UInt16 ArgCount { get => 1; }

        public UInt16 ConnHandle { get; set; }

        public UInt16 Reserved { get; set; }

        public IATTAttribute Param { get; protected set; }

        public GATTAttrWriteParamSingle(UInt16 connHandle,
                                        bool isLongWrite,
                                        bool noRespReq,
                                        IATTAttribute writeParam)
        {
            ConnHandle = connHandle;
            if (writeParam == null)
            {
                throw new ArgumentNullException(nameof(writeParam));
            }

            // A long write and a write without response exclude each other, so asking for both is
            // rejected. Only ConnHandle has been set by this point.
            if (isLongWrite && noRespReq)
            {
                throw new InvalidOperationException($"{nameof(isLongWrite)} and {nameof(noRespReq)} cannot both be true in the same call.");
            }

            if (writeParam.WireSizeInBytes > UInt16.MaxValue)
            {
                throw new ArgumentOutOfRangeException(nameof(writeParam));
            }

            // Total size is the attribute size plus the header; for a 20-byte attribute that is 26
            // bytes.
            _wireSizeInBytes = writeParam.WireSizeInBytes + s_prePayloadByteLen;
            LongWrite = isLongWrite;
            NoResp = noRespReq;
            Param = writeParam;
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            throw new NotImplementedException("Don't need to deserialize GATTAttrWriteParamsBundle");
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Space is measured from offset, so a buffer of exactly offset plus WireSizeInBytes is
            // enough. Too little throws before any byte is written.
            if ((buf.Length - offset) < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf));
            }
            Span<byte> tmp = buf.Span.Slice(offset);
            // Header layout: byte 0 is the long-write flag, byte 1 the no-response flag, bytes 2-3
            // ArgCount (always 1) and bytes 4-5 ConnHandle, written in host byte order.
            tmp[0] = (byte)(LongWrite ? 1 : 0);
            tmp[1] = (byte)(NoResp ? 1 : 0);
            tmp = tmp.Slice(sizeof(UInt16));
            BitConverter.GetBytes(ArgCount).CopyTo(tmp);
            tmp = tmp.Slice(sizeof(UInt16));
            BitConverter.GetBytes(ConnHandle).CopyTo(tmp);
            // slice again for the parameter
            Memory<byte> tmpSlice = buf.Slice(s_prePayloadByteLen + offset);
            ((IWireStructure)Param).FillToBuffer(tmpSlice, 0);
            tmpSlice = tmpSlice.Slice(Param.WireSizeInBytes);
            return WireSizeInBytes;
        }
    }
}
