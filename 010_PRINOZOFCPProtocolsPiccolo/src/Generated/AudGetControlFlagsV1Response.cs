namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    /// <summary>
    /// Piccolo command &lt;Aud, GetControlFlagsV1&gt; response.
    /// 
    /// No description was provided.
    /// </summary>
    internal class AudGetControlFlagsV1Response : IAudGetControlFlagsV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        
        /// <summary>
        /// AudGetControlFlagsV1Response decoding constructor.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="rawBytes">the array segment of bytes provided from the aid response.</param>
        /// <param name="remainingBytes">any bytes remaining from the rawBytes provided.</param>
        public AudGetControlFlagsV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var members = FromBytes(rawBytes, out remainingBytes);
            // When bytes follow this response, only the part up to the remaining bytes is kept, so
            // GetBytes and ToString show just this response.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Length is never assigned, so it always reads zero even though FromBytes decodes it.
            InhibitAudioOutput = members.inhibitAudioOutput; 
            InhibitDtmfDetection = members.inhibitDtmfDetection; 
            ForceIndicatorLevel = members.forceIndicatorLevel; 
            ForceDirectionalityCheck = members.forceDirectionalityCheck; 
            
        }

        /// <summary>
        /// Gets the length field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public byte Length { get; }
        
        /// <summary>
        /// Gets the inhibitAudioOutput field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool InhibitAudioOutput { get; }
        
        /// <summary>
        /// Gets the inhibitDtmfDetection field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool InhibitDtmfDetection { get; }
        
        /// <summary>
        /// Gets the forceIndicatorLevel field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool ForceIndicatorLevel { get; }
        
        /// <summary>
        /// Gets the forceDirectionalityCheck field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool ForceDirectionalityCheck { get; }

        public MuteBits MuteBits => MuteBits.None;

        /// <summary>
        /// Converts the supplied values to a collection of bytes for this command.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="inhibitAudioOutput"> The inhibitAudioOutput value.</param>
        /// <param name="inhibitDtmfDetection"> The inhibitDtmfDetection value.</param>
        /// <param name="forceIndicatorLevel"> The forceIndicatorLevel value.</param>
        /// <param name="forceDirectionalityCheck"> The forceDirectionalityCheck value.</param>
        /// <returns>A collection of bytes</returns>
        public static IReadOnlyList<byte> ToBytes(bool inhibitAudioOutput,bool inhibitDtmfDetection,bool forceIndicatorLevel,bool forceDirectionalityCheck)
        {
            var bytes = new List<byte>();
            // Length counts the flag bytes after it, two here, so the encoded form is three bytes.
            var length = (byte)0x02; 
            bytes.Add(length);
            var byte0 = (byte)0;
            // Bit 0 of the first flag byte is left unused; audio output uses 0x02 and tone
            // detection 0x04.
            byte0 |= inhibitAudioOutput ? (byte)0x02 : (byte)0;
            byte0 |= inhibitDtmfDetection ? (byte)0x04 : (byte)0;
            bytes.Add(byte0);
            byte0 = (byte)0;
            // The second flag byte holds the force flags in bits 0x01 and 0x02.
            byte0 |= forceIndicatorLevel ? (byte)0x01 : (byte)0;
            byte0 |= forceDirectionalityCheck ? (byte)0x02 : (byte)0; 
            bytes.Add(byte0);
            // The list already holds three bytes, so this padding never adds anything.
            if (bytes.Count < 1) bytes.AddRange(new byte[1-bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Converts the supplied bytes to a collection of</summary>
        /// <param name="bytes">the raw byte array to extract the values from.</param>
        /// <param name="remainingBytes">any bytes remaining from the rawBytes provided.</param>
        /// <returns>a collection of response values.</returns>
        public static (byte length, bool inhibitAudioOutput, bool inhibitDtmfDetection, bool forceIndicatorLevel, bool forceDirectionalityCheck) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least the length byte must be present.
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AudGetControlFlagsV1");
            var length = bytes.Array[bytes.Offset] ;
            // The declared length plus its own byte must fit, for example length 2 needs at least
            // 3 bytes.
            if (bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AudGetControlFlagsV1");
            // Each flag reads false when its byte is absent, so a short reply with a small length
            // still decodes.
            var inhibitAudioOutput = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0; 
            var inhibitDtmfDetection = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x04) != 0; 
            var forceIndicatorLevel = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 0x01) != 0; 
            var forceDirectionalityCheck = bytes.Count >= 3 && (bytes.Array[bytes.Offset + 2] & 0x02) != 0; 
            // Remaining bytes start after the length byte and its payload, for example at index 3
            // when length is 2; at least one byte is always consumed.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ?
                bytes.Skip(Math.Max(1, length + 1)) :
                PiccoloProtocolExtensions.EmptyByteArray;
            return (length , inhibitAudioOutput, inhibitDtmfDetection, forceIndicatorLevel, forceDirectionalityCheck);
        }
        

        /// <summary>
        /// Creates a string representation of this instance.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder(nameof(AudGetControlFlagsV1Response));
            sb.Append("(");
            sb.Append($"Length: {this.Length}");
            sb.Append($", InhibitAudioOutput: {this.InhibitAudioOutput}");
            sb.Append($", InhibitDtmfDetection: {this.InhibitDtmfDetection}");
            sb.Append($", ForceIndicatorLevel: {this.ForceIndicatorLevel}");
            sb.Append($", ForceDirectionalityCheck: {this.ForceDirectionalityCheck}");
            // The hex dump shows only the bytes kept for this response, not any that followed.
            sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
