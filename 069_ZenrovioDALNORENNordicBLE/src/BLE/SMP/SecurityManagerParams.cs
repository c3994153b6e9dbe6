/*
 * Holds eight one-byte security manager settings and copies them to and from an eight-byte block,
 * one byte per property in declaration order with no conversion.
 */
using System;
using System.Buffers;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
    /// <summary>
    /// A class to represent security manager parameters
    /// </summary>
    public class SecurityManagerParams : AbstractWireTranslator, ISecurityManagerParams
    {
        #region ISecurityManagerParams

        /// <summary>
        /// Each of these bytes is stored as given; nothing here checks that a value is a valid
        /// setting.
        /// </summary>
        public byte sm_io_cap { get; set; }
        public byte sm_oob_data_flag { get; set; }
        public byte sm_bonding { get; set; }
        public byte sm_mitm { get; set; }
        public byte sm_sc { get; set; }
        public byte sm_keypress { get; set; }
        public byte sm_our_key_dist { get; set; }
        public byte sm_their_key_dist { get; set; }
        #endregion ISecurityManagerParams

        public override int WireSizeInBytes => 8;

        /// <summary>
        /// Reading takes bytes 0 through 7 after offset; this method itself does no length check.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var transBuf = buf.Slice(offset);
            // Security manager params
            sm_io_cap = transBuf[0x00];
            sm_oob_data_flag = transBuf[0x01];
            sm_bonding = transBuf[0x02];
            sm_mitm = transBuf[0x03];
            sm_sc = transBuf[0x04];
            sm_keypress = transBuf[0x05];
            sm_our_key_dist = transBuf[0x06];
            sm_their_key_dist = transBuf[0x07];
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Writing checks that at least eight bytes remain after offset, so a ten-byte buffer
            // with offset 3 leaves seven and throws before any byte is written.
            var transBuf = buf.Span.Slice(offset);
            if (transBuf.Length < WireSizeInBytes)
                throw new ArgumentOutOfRangeException("offset");

            transBuf[0x00] = this.sm_io_cap;
            transBuf[0x01] = this.sm_oob_data_flag;
            transBuf[0x02] = this.sm_bonding;
            transBuf[0x03] = this.sm_mitm;
            transBuf[0x04] = this.sm_sc;
            transBuf[0x05] = this.sm_keypress;
            transBuf[0x06] = this.sm_our_key_dist;
            transBuf[0x07] = this.sm_their_key_dist;

            // The count returned is always eight, whatever the offset.
            return WireSizeInBytes;
        }
    }
}
