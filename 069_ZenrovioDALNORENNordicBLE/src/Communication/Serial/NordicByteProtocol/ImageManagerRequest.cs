using System;
using System.Linq;
using System.Security.Cryptography;


namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    /// <summary>
    /// Implementation of C-struct image_mgr_request
    /// </summary>
    internal partial class ImageManagerRequest : AbstractWireTranslator
    {
        // All properties should be backed by fields, as access is frequent and we do not assume immutable-after-init.
        // This invariant must be maintained for proper serialization.
        private readonly ReadOnlyMemory<byte /* at most 512 bytes, normally 457 bytes */> _imagePayload;
        private readonly byte[] _payloadHash;
        private readonly ulong _offset;
        private readonly ulong _imageSize;
        private readonly bool _upgradeOnly;

        public ImageManagerRequest(ReadOnlyMemory<byte> imageData, ulong offset, ulong totalImageSize, bool upgradeOnly)
        {
            _imagePayload = imageData;
            _offset = offset;
            _imageSize = totalImageSize;
            _upgradeOnly = upgradeOnly;

            // The hash covers only this chunk's payload, not the whole image, and is computed once
            // because the fields are readonly.
            using (var sha = SHA256.Create())
            {
                // ToArray copies the chunk so it can be hashed.
                _payloadHash = sha.ComputeHash(imageData.ToArray());
            }
        }

        /// <summary>Offset, image size, upgrade flag, payload hash, payload length, payload.</summary>
        public override int WireSizeInBytes => 8 + 8 + 1 + _payloadHash.Length + 2 + _imagePayload.Length;

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            if ((buf.Length - offset) < WireSizeInBytes)
            {
                throw new ArgumentOutOfRangeException(nameof(buf));
            }
            Span<byte> tmp = buf.Span.Slice(offset);
            BitConverter.GetBytes(_offset).CopyTo(tmp);
            BitConverter.GetBytes(_imageSize).CopyTo(tmp.Slice(8));
            tmp[16] = (byte)(_upgradeOnly ? 1 : 0);
            _payloadHash.CopyTo(tmp.Slice(17));
            tmp = tmp.Slice(17 + _payloadHash.Length);
            BitConverter.GetBytes((ushort)_imagePayload.Length).CopyTo(tmp);
            _imagePayload.Span.CopyTo(tmp.Slice(2));
            return WireSizeInBytes;
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            throw new NotSupportedException("Don't need to deserialize ImageManagerRequest");
        }
    }
}
