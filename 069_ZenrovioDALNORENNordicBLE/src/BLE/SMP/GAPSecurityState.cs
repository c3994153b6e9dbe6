/*
 * Decodes a four-byte security state word into three flags and an encryption key size; writing it
 * back is refused.
 */
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;
using System.Linq;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
    /// <summary>
    /// A class to represent BLEGAPSecurityState
    /// </summary>
    public class GAPSecurityState : AbstractWireTranslator, IGAPSecurityState
    {
        /// <inheritdoc/>
        public override int WireSizeInBytes => 4;

        /// <inheritdoc/>
        public bool IsEncrypted { get; private set; }

        /// <inheritdoc/>
        public bool IsAuthenticated { get; private set; }

        /// <inheritdoc/>
        public bool IsBonded { get; private set; }

        /// <inheritdoc/>
        public int EncryptionKeySize { get; private set; }

        /// <inheritdoc/>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var transBuf = buf.Slice(offset);
            // The first four bytes after offset form one Int32 in host byte order.
            var state = BitConverter.ToInt32(transBuf.Slice(0, 4).ToArray(), 0);
            IsEncrypted = ((state & 0x01) != 0);
            IsAuthenticated = ((state & 0x02) != 0);
            IsBonded = ((state & 0x04) != 0);
            // Bits 0, 1 and 2 give the flags and everything from bit 3 up is the key size, so a
            // word of 0x83 reads as encrypted and authenticated, not bonded, with key size 131 >>
            // 3 = 16.
            EncryptionKeySize = (state >> 3);
        }

        /// <inheritdoc/>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotSupportedException($"{nameof(GAPSecurityState)} can only be read from a buffer.");
        }
    }
}
