/*
 * Represents a discovered GATT service: its handle range, its UUID and the characteristics found
 * under it, keyed by UUID. The 24-byte wire record holds the start handle, the end handle, then
 * the UUID from byte 4. Characteristics are never read from or written to the wire; they come only
 * from the list constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTService :
         AbstractWireTranslator,
         IGATTService
    {
        #region Private Fields
        /// <summary>
        /// One entry per characteristic UUID. The buffer and default constructors leave it empty.
        /// </summary>
        private readonly Dictionary<IUUID, IGATTCharacteristic> _characteristics = new Dictionary<IUUID, IGATTCharacteristic>();
        #endregion

        #region Public Properties
        public override int WireSizeInBytes => 24;

        public UInt16 StartHandle { get; set; }

        public UInt16 EndHandle { get; set; }

        public IUUID Uuid { get; set; }

        public IReadOnlyDictionary<IUUID, IGATTCharacteristic> DiscoveredCharacteristics => _characteristics;
        #endregion

        #region Ctors
        public GATTService()
        {
            Uuid = new UUID();
        }

        public GATTService(UInt16 startHandle, UInt16 endHandle, IUUID uuid, List<IGATTCharacteristic> characteristics = null)
        {
            StartHandle = startHandle;
            EndHandle = endHandle;
            Uuid = uuid;
            // With no characteristics passed this is an empty dictionary. When two characteristics
            // share a UUID, the first one is kept.
            _characteristics = characteristics?.GroupBy((IGATTCharacteristic ch) => ch.Uuid).ToDictionary(g => g.Key, g => g.First()) ?? new Dictionary<IUUID, IGATTCharacteristic>();
        }

        /// <summary>
        /// Slices to offset first, then fills from offset 0 of that slice, which reads the same
        /// bytes as passing offset through.
        /// </summary>
        public GATTService(ReadOnlySpan<byte> buf, int offset = 0)
        {
            ReadOnlySpan<byte> tmpSlice = buf.Slice(offset);
            FillFromBuffer(tmpSlice, 0);
        }
        #endregion

        #region Public Methods
        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Only 8 bytes (24 minus 16) must follow offset: the two handles plus 4. Whatever the
            // UUID needs beyond that is not checked here.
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
            // ToUInt16 reads the first two bytes of the copied slice. So StartHandle comes from
            // bytes 0-1 and EndHandle from bytes 2-3, in host byte order.
            StartHandle = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            EndHandle = BitConverter.ToUInt16(tmpSlice.ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            // The UUID is built directly from the slice at byte 4 rather than filled into an
            // existing object.
            Uuid = new UUID(tmpSlice, 0);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Mirrors the read layout. Nothing is checked here, so a short buffer fails in Slice
            // or CopyTo, and no characteristic data is written.
            Memory<byte> tmpSlice = buf.Slice(offset);
            BitConverter.GetBytes(StartHandle).CopyTo(tmpSlice);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            BitConverter.GetBytes(EndHandle).CopyTo(tmpSlice);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            ((IWireStructure)Uuid).FillToBuffer(tmpSlice, 0);
            return WireSizeInBytes;
        }
        #endregion
    }
}
