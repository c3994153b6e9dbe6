/*
 * Reads the two-byte header of a service table row: an entry type byte and a length byte. Writing
 * it is not supported.
 */
using System;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTServiceTableRowHeader :
         AbstractWireTranslator,
         IGATTServiceTableRowHeader
    {
        #region Public Properties
        public override int WireSizeInBytes => 2;

        public ha_service_table_header_type EntryType { get; set; }

        public byte Len { get; set; }
        #endregion

        #region Protected Methods
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            ReadOnlySpan<byte> bufSlice = buf.Slice(offset);
            // An unknown type byte throws ArgumentOutOfRangeException. GATTServiceParser catches
            // it as ArgumentException and stops at that row.
            if (!Enum.IsDefined(typeof(ha_service_table_header_type), bufSlice[0]))
            {
                throw new ArgumentOutOfRangeException(nameof(bufSlice));
            }
            EntryType = (ha_service_table_header_type)bufSlice[0];
            // Len is one byte, so a row body spans at most 255 bytes.
            Len = bufSlice[1];
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException($"Don't need to serialize{buf} {nameof(GATTServiceTableRowHeader)}");
        }
        #endregion
    }
}
