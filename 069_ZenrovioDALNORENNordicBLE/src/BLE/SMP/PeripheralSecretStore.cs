using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovio.DALNOREN.NordicBLE.BLE.SMP
{
    /// <inheritdoc/>
    public class PeripheralSecretStore : AbstractWireTranslator, IPeripheralSecretStore
    {
        /// <inheritdoc/>
        public override int WireSizeInBytes => 74;

        /// <inheritdoc/>
        public IBLEAddr PeerAddress { get; private set; }
        /// <inheritdoc/>
        public byte KeySize { get; private set; }
        /// <inheritdoc/>
        public ushort Ediv { get; private set; }
        /// <inheritdoc/>
        public ulong Random { get; private set; }
        /// <inheritdoc/>
        public byte[] LTK { get; private set; }
        /// <inheritdoc/>
        public byte[] IRK { get; private set; }
        /// <inheritdoc/>
        public byte[] CSRK { get; private set; }
        /// <inheritdoc/>
        public bool Authenticated { get; private set; }
        /// <inheritdoc/>
        public bool SecureConnection { get; private set; }

        /// <summary>
        /// Creates and empty <see cref="PeripheralSecretStore"/>. This is intended to be used as a 
        /// receiving container.
        /// </summary>
        public PeripheralSecretStore() : base()
        { }

        /// <summary>
        /// Constructor for generating from a pairing event in host mode
        /// </summary>
        public PeripheralSecretStore(IBLEAddr identityAddress, byte[] crsk,
            byte[] ltk, byte[] irk, ushort ediv, ulong random,
            bool secureConnection = false)
        {
            // A null address throws an out-of-range error rather than an argument-null error.
            if (identityAddress == null) { throw new ArgumentOutOfRangeException(nameof(identityAddress)); }
            this.PeerAddress = identityAddress;
            // Use the LTK that is possibly here or IRK if LTK is not there, otherwise fake it with 16
            this.KeySize = (byte)(ltk?.Length ?? irk?.Length ?? 16);
            // CSRK means authenticated (bonded) so if CSRK is null then not authenticated and LTK is fake
            this.CSRK = crsk;
            this.LTK = ltk;
            // If the IRK (fixedIrk is 16 bytes of zero) is the "fake" then assume there is no IRK, 
            // otherwise IRK is valid
            this.IRK = irk;
            this.Ediv = ediv;
            this.Random = random;

            // Assume that if the remainder can be provided, we are encrypted and empty params are packed with zeros
            this.SecureConnection = secureConnection;
            // if we have a CSRK then it means we were bonded and authenticated
            this.Authenticated = (CSRK != null);
            // If we have a fixed irk then that is every other bond and it means it was not an "Identity address"           
            if (IRK == null || (IRK.SequenceEqual(fixedIrk))) { this.IRK = null; } // it isn't a valid bond without the rest of the keys so  make this invalid
            else if (!secureConnection && (Ediv == 0 && Random == 0)) // ltk negotiation is the same for srk and mitm
            { throw new InvalidOperationException("No non-zero ediv and rand provided, this probably isn't a valid bond."); }
        }

        private static byte[] fixedIrk = Enumerable.Repeat(0, 16).Select(x => (byte)x).ToArray();
        /// <inheritdoc/>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // fill wire struct
            var transBuf = buf.Slice(offset);
            this.PeerAddress = new BLEAddr();
            ((IWireStructure)this.PeerAddress).FillFromBuffer(transBuf);
            // The address occupies its own wire size ahead of the key fields, so every offset
            // below depends on it.
            transBuf = transBuf.Slice(this.PeerAddress.WireSizeInBytes);

            this.KeySize = transBuf[0x00];
            transBuf = transBuf.Slice(0x01);

            this.Ediv = BitConverter.ToUInt16(transBuf.Slice(0, 2).ToArray(), 0);
            transBuf = transBuf.Slice(0x02);

            this.Random = BitConverter.ToUInt64(transBuf.Slice(0, 8).ToArray(), 0);
            transBuf = transBuf.Slice(0x08);

            var isAuth = BitConverter.ToInt32(transBuf.Slice(0, 4).ToArray(), 0);
            // The auth word is a 32-bit integer, and only the value 1 counts as authenticated.
            this.Authenticated = isAuth == 1;
            transBuf = transBuf.Slice(0x04);

            this.SecureConnection = transBuf[0] == 1;
            transBuf = transBuf.Slice(0x01);

            var hasLTK = transBuf[0] == 1;
            transBuf = transBuf.Slice(0x01);

            if (hasLTK)
            {
                this.LTK = transBuf.Slice(0, 16).ToArray();
            }

            // The 16 key bytes are skipped even when the flag is clear, so absent keys keep fixed
            // positions.
            transBuf = transBuf.Slice(16);
            var hasIRK = transBuf[0] == 1;
            transBuf = transBuf.Slice(1);
            if (hasIRK)
            {
                this.IRK = transBuf.Slice(0, 16).ToArray();
            }

            transBuf = transBuf.Slice(16);
            var hasCSRK = transBuf[0] == 1;
            transBuf = transBuf.Slice(1);
            if (hasCSRK)
            {
                this.CSRK = transBuf.Slice(0, 16).ToArray();
            }
        }

        /// <inheritdoc/>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            var transBuf = buf.Slice(offset);
            ((IWireStructure)this.PeerAddress).FillToBuffer(transBuf);
            transBuf = transBuf.Slice(this.PeerAddress.WireSizeInBytes);

            // keysize
            transBuf.Span[0] = this.KeySize;
            transBuf = transBuf.Slice(1);

            // ediv and rand
            var copyEdivLoc = BitConverter.GetBytes(this.Ediv);
            copyEdivLoc.AsSpan().CopyTo(transBuf.Span);
            transBuf = transBuf.Slice(copyEdivLoc.Length);

            var copyRandLoc = BitConverter.GetBytes(this.Random);
            copyRandLoc.AsSpan().CopyTo(transBuf.Span);
            transBuf = transBuf.Slice(copyRandLoc.Length);

            // authed
            var copyIsAuthLoc = BitConverter.GetBytes(Authenticated ? 1 : 0);
            copyIsAuthLoc.AsSpan().CopyTo(transBuf.Span);
            transBuf = transBuf.Slice(copyIsAuthLoc.Length);

            // secured
            transBuf.Span[0] = (byte)(SecureConnection ? 1 : 0);
            transBuf = transBuf.Slice(1);

            // ltkpresent & value
            transBuf.Span[0] = (byte)(this.LTK?.Length == 16 ? 1 : 0);
            transBuf = transBuf.Slice(0x01);
            // As in reading, the 16 key bytes are skipped even when the key is absent.
            if (this.LTK?.Length == 16)
            {
                this.LTK.AsSpan().CopyTo(transBuf.Span);
            }
            transBuf = transBuf.Slice(16);

            // irkpresnt & value
            transBuf.Span[0] = (byte)(this.IRK?.Length == 16 ? 1 : 0);
            transBuf = transBuf.Slice(0x01);
            if (this.IRK?.Length == 16)
            {
                this.IRK.AsSpan().CopyTo(transBuf.Span);
            }
            transBuf = transBuf.Slice(16);

            // csrkpresent & value
            transBuf.Span[0] = (byte)(this.CSRK?.Length == 16 ? 1 : 0);
            transBuf = transBuf.Slice(0x01);
            if (this.CSRK?.Length == 16)
            {
                this.CSRK.AsSpan().CopyTo(transBuf.Span);
                transBuf = transBuf.Slice(this.CSRK.Length);
            }

            // Reports the full 74 bytes whatever number of bytes was actually written.
            return this.WireSizeInBytes;
        }
    }
}
