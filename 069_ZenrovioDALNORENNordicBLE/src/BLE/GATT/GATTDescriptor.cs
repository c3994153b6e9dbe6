/*
 * Represents a GATT descriptor and converts it to and from a 24-byte wire record. The record is a
 * two-byte handle, two skipped bytes, then the UUID from byte 4.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTDescriptor :
         AbstractWireTranslator,
         IGATTDescriptor
    {
        #region Public Properties
        public override int WireSizeInBytes => 24;

        public UInt16 Handle { get; set; }

        public IUUID Uuid { get; set; }
        #endregion

        #region Ctors
        public GATTDescriptor()
        {
            Uuid = new UUID();
        }
        #endregion

        #region Public Methods
        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Only 8 bytes (24 minus 16) must follow offset. The handle and skipped bytes take 4,
            // and whatever the UUID read needs beyond that is not checked here.
            if ((buf.Length - offset) < WireSizeInBytes - 16)
            {
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }
            FillFromBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if ((buf.Length - offset) < WireSizeInBytes - 16)
            {
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");
            }
            FillFromBufferImpl(buf.Span, offset);
        }
        #endregion

        #region Protected Methods
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            ReadOnlySpan<byte> tmpSlice = buf.Slice(offset);
            Handle = BitConverter.ToUInt16(tmpSlice.Slice(0, sizeof(UInt16)).ToArray(), 0);
            // Skips the handle and the two bytes after it, so the UUID starts at byte 4, matching
            // what FillToBufferImpl writes.
            tmpSlice = tmpSlice.Slice(4);
            // A new UUID is created on each read, so a Uuid object handed out earlier is not
            // changed by refilling.
            Uuid = new UUID();
            ((IWireStructure)Uuid).FillFromBuffer(tmpSlice, 0);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            Memory<byte> tmpSlice = buf.Slice(offset);
            // Handle is written in host byte order. Bytes 2-3 keep whatever buf already held.
            BitConverter.GetBytes(Handle).CopyTo(tmpSlice);
            // When written the UUID starts at byte 4, after the handle and two skipped bytes, as when
            // reading.
            tmpSlice = tmpSlice.Slice(4);
            ((IWireStructure)Uuid).FillToBuffer(tmpSlice, 0);
            return WireSizeInBytes;
        }
        #endregion
    }
}
