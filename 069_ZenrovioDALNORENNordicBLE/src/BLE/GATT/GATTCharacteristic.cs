/*
 * Represents a discovered GATT characteristic and converts it to and from a 28-byte wire record.
 * The record holds the definition handle, value handle, a property byte and three skipped bytes,
 * then the UUID from byte 8. Reading also expands the property byte into a set of single-bit
 * flags. Descriptors are not part of the record; they come from whichever constructor is used.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTCharacteristic :
         AbstractWireTranslator,
         IGATTCharacteristic
    {
        #region Private Fields
        /// <summary>
        /// Holds one entry per set bit of the property byte. A HashSet keeps duplicates out whether
        /// flags are passed in or parsed.
        /// </summary>
        private readonly HashSet<CharPropFlags> _hashedFlags = new HashSet<CharPropFlags>();

        private List<IGATTDescriptor> _descriptors;
        #endregion

        #region Public Properties
        public override int WireSizeInBytes => 28;

        public UInt16 DefinitionHandle { get; set; }

        public UInt16 ValueHandle { get; set; }

        public byte PropertiesRaw { get; set; }

        public IReadOnlyCollection<CharPropFlags> PropertiesParsed => _hashedFlags;

        public IUUID Uuid { get; set; }

        public IReadOnlyList<IGATTDescriptor> Descriptors => _descriptors;
        #endregion

        #region Ctors
        public GATTCharacteristic()
        {
            Uuid = new UUID();
            _descriptors = new List<IGATTDescriptor>();
        }

        /// <summary>
        /// Parses the record first, then attaches the caller's descriptor list as given, without
        /// copying it.
        /// </summary>
        public GATTCharacteristic(ReadOnlySpan<byte> buf, List<IGATTDescriptor> discs, int offset = 0)
        {
            FillFromBuffer(buf, offset);
            _descriptors = discs;
        }

        public GATTCharacteristic(UInt16 definitionHandle,
                                  UInt16 valueHandle,
                                  IUUID uuid,
                                  byte propertiesRaw = 0,
                                  IReadOnlyCollection<CharPropFlags> propertiesParsed = null,
                                  List<IGATTDescriptor> descriptors = null)
        {
            DefinitionHandle = definitionHandle;
            ValueHandle = valueHandle;
            Uuid = uuid;
            PropertiesRaw = propertiesRaw;
            // The raw byte and the parsed flags are stored as passed and are not checked against
            // each other.
            foreach (var prop in propertiesParsed ?? Array.Empty<CharPropFlags>())
            {
                _hashedFlags.Add(prop);
            }
            _descriptors = descriptors ?? new List<IGATTDescriptor>();
        }
        #endregion

        #region Public Methods
        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Only 12 bytes (28 minus 16) must follow offset: the 8 header bytes plus 4. Whatever
            // the UUID read needs beyond that is not checked here.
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
            DefinitionHandle = BitConverter.ToUInt16(tmpSlice.Slice(0, sizeof(UInt16)).ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            ValueHandle = BitConverter.ToUInt16(tmpSlice.Slice(0, sizeof(UInt16)).ToArray(), 0);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            PropertiesRaw = tmpSlice[0];
            // Skips the property byte and the three bytes after it, so the UUID is read from byte
            // 8.
            tmpSlice = tmpSlice.Slice(4);
            Uuid = new UUID();
            ((IWireStructure)Uuid).FillFromBuffer(tmpSlice, 0);
            // Tests each of the eight bits from 0x01 to 0x80. For example, a raw value of 0x12
            // adds the flags for 0x02 and 0x10.
            for (int i = 0x01; i < 256; i <<= 1)
            {
                var bit = (byte)i;
                if ((PropertiesRaw & bit) == bit)
                {
                    _hashedFlags.Add((CharPropFlags)bit);
                }
            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Nothing is length-checked here, so a short buffer fails in Slice or CopyTo. Bytes
            // 5-7 keep whatever buf already held.
            Memory<byte> tmpSlice = buf.Slice(offset);
            BitConverter.GetBytes(DefinitionHandle).CopyTo(tmpSlice);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            BitConverter.GetBytes(ValueHandle).CopyTo(tmpSlice);
            tmpSlice = tmpSlice.Slice(sizeof(UInt16));
            tmpSlice.Span[0] = PropertiesRaw;
            // As when reading, the property byte is followed by three skipped bytes, so the UUID
            // starts at byte 8.
            tmpSlice = tmpSlice.Slice(4);
            ((IWireStructure)Uuid).FillToBuffer(tmpSlice, 0);
            return WireSizeInBytes;
        }
        #endregion
    }
}
