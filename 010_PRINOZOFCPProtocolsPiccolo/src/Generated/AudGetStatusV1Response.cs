namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    /// <summary>
    /// Piccolo command &lt;Aud, GetStatusV1&gt; response.
    /// 
    /// No description was provided.
    /// </summary>
    internal class AudGetStatusV1Response : IAudGetStatusV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        
        /// <summary>
        /// AudGetStatusV1Response decoding constructor.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="rawBytes">the array segment of bytes provided from the aid response.</param>
        /// <param name="remainingBytes">any bytes remaining from the rawBytes provided.</param>
        public AudGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var members = FromBytes(rawBytes, out remainingBytes);
            // Trims the kept bytes to this response when more data follows, so GetBytes excludes
            // the next message.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            // Length is not set from the decoded members and stays zero.
            Ready = members.ready; 
            CalibrationInProgress = members.calibrationInProgress; 
            ToneInProgress = members.toneInProgress; 
            IndicatorInProgress = members.indicatorInProgress; 
            TtsActive = members.ttsActive; 
            AppletInProgress = members.appletInProgress; 
            RealTimeDataInProgress = members.realTimeDataInProgress; 
            TelecoilActive = members.telecoilActive; 
            
        }

        /// <summary>
        /// Gets the length field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public byte Length { get; }
        
        /// <summary>
        /// Gets the ready field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool Ready { get; }
        
        /// <summary>
        /// Gets the calibrationInProgress field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool CalibrationInProgress { get; }
        
        /// <summary>
        /// Gets the toneInProgress field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool ToneInProgress { get; }
        
        /// <summary>
        /// Gets the indicatorInProgress field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool IndicatorInProgress { get; }
        
        /// <summary>
        /// Gets the ttsActive field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool TtsActive { get; }
        
        /// <summary>
        /// Gets the appletInProgress field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool AppletInProgress { get; }
        
        /// <summary>
        /// Gets the realTimeDataInProgress field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool RealTimeDataInProgress { get; }
        
        /// <summary>
        /// Gets the telecoilActive field value from the aid response.
        ///
        /// No description was provided.
        /// </summary>
        public bool TelecoilActive { get; }

        /// <summary>
        /// Converts the supplied values to a collection of bytes for this command.
        ///
        /// No description was provided.
        /// </summary>
        /// <param name="ready"> The ready value.</param>
        /// <param name="calibrationInProgress"> The calibrationInProgress value.</param>
        /// <param name="toneInProgress"> The toneInProgress value.</param>
        /// <param name="indicatorInProgress"> The indicatorInProgress value.</param>
        /// <param name="ttsActive"> The ttsActive value.</param>
        /// <param name="appletInProgress"> The appletInProgress value.</param>
        /// <param name="realTimeDataInProgress"> The realTimeDataInProgress value.</param>
        /// <param name="telecoilActive"> The telecoilActive value.</param>
        /// <returns>A collection of bytes</returns>
        public static IReadOnlyList<byte> ToBytes(bool ready,bool calibrationInProgress,bool toneInProgress,bool indicatorInProgress,bool ttsActive,bool appletInProgress,bool realTimeDataInProgress,bool telecoilActive)
        {
            var bytes = new List<byte>();
            // One status byte follows the length byte, so the encoded form is two bytes.
            var length = (byte)0x01; 
            bytes.Add(length);
            var byte0 = (byte)0;
            // All eight status flags share one byte, from 0x01 for ready up to 0x80 for telecoil;
            // ready and telecoil together give 0x81.
            byte0 |= ready ? (byte)0x01 : (byte)0;
            byte0 |= calibrationInProgress ? (byte)0x02 : (byte)0;
            byte0 |= toneInProgress ? (byte)0x04 : (byte)0;
            byte0 |= indicatorInProgress ? (byte)0x08 : (byte)0;
            byte0 |= ttsActive ? (byte)0x10 : (byte)0;
            byte0 |= appletInProgress ? (byte)0x20 : (byte)0;
            byte0 |= realTimeDataInProgress ? (byte)0x40 : (byte)0;
            byte0 |= telecoilActive ? (byte)0x80 : (byte)0; 
            bytes.Add(byte0);
            // Two bytes are already present, so this never pads.
            if (bytes.Count < 1) bytes.AddRange(new byte[1-bytes.Count]);
            return bytes;
        }

        /// <summary>
        /// Converts the supplied bytes to a collection of</summary>
        /// <param name="bytes">the raw byte array to extract the values from.</param>
        /// <param name="remainingBytes">any bytes remaining from the rawBytes provided.</param>
        /// <returns>a collection of response values.</returns>
        public static (byte length, bool ready, bool calibrationInProgress, bool toneInProgress, bool indicatorInProgress, bool ttsActive, bool appletInProgress, bool realTimeDataInProgress, bool telecoilActive) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment is rejected before the length byte is read.
            if (bytes.Count < 1) throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for AudGetStatusV1");
            var length = bytes.Array[bytes.Offset] ;
            // For length 1 at least two bytes are required, the length byte and the status byte.
            if (bytes.Count < length + 1) throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AudGetStatusV1");
            // If only the length byte is present, for example length 0, every flag reads false.
            var ready = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x01) != 0; 
            var calibrationInProgress = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x02) != 0; 
            var toneInProgress = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x04) != 0; 
            var indicatorInProgress = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x08) != 0; 
            var ttsActive = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x10) != 0; 
            var appletInProgress = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x20) != 0; 
            var realTimeDataInProgress = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x40) != 0; 
            var telecoilActive = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & 0x80) != 0; 
            // The next message starts after length plus one bytes; a length of 0 still skips the
            // length byte.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ?
                bytes.Skip(Math.Max(1, length + 1)) :
                PiccoloProtocolExtensions.EmptyByteArray;
            return (length , ready, calibrationInProgress, toneInProgress, indicatorInProgress, ttsActive, appletInProgress, realTimeDataInProgress, telecoilActive);
        }
        

        /// <summary>
        /// Creates a string representation of this instance.
        /// </summary>
        /// <returns>the string representation.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder(nameof(AudGetStatusV1Response));
            sb.Append("(");
            sb.Append($"Length: {this.Length}");
            sb.Append($", Ready: {this.Ready}");
            sb.Append($", CalibrationInProgress: {this.CalibrationInProgress}");
            sb.Append($", ToneInProgress: {this.ToneInProgress}");
            sb.Append($", IndicatorInProgress: {this.IndicatorInProgress}");
            sb.Append($", TtsActive: {this.TtsActive}");
            sb.Append($", AppletInProgress: {this.AppletInProgress}");
            sb.Append($", RealTimeDataInProgress: {this.RealTimeDataInProgress}");
            sb.Append($", TelecoilActive: {this.TelecoilActive}");
            // Logs the byte count and hex of this response only.
            sb.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc />
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
