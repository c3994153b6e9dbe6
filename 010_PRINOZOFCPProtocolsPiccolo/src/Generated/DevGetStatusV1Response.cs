using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    // Dev Get Status (V1)
    internal class DevGetStatusV1Response : IDevGetStatusV1Response
    {
        /// <summary>
        /// Covers only the bytes this response consumed, not any trailing data.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;
        
        /// <summary>
        /// Constructs an instance of a Dev Get Status (V1) argument from deserialized input data
        /// </summary>
        /// <param name="rawBytes">The raw bytes constructing this type</param>
        /// <param name="remainingBytes">The bytes remaining after deserializing the argument</param>
        public DevGetStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            // The raw slice ends where the remaining bytes begin. For example, offset 0 with
            // remaining bytes at offset 5 keeps 5 bytes. With nothing remaining, the whole input
            // is kept.
            _rawBytes = remainingBytes.Count <= 0 ? rawBytes : new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset);
            // Item1 is the length byte and is not copied to Length.
            Ready = tuple.Item2;
            ProgrammingMode = tuple.Item3;
            NvmWriteError = tuple.Item4;
            Exception = tuple.Item5;
            ProgrammingModeForceReinit = tuple.Item6;
            ProgrammingModeForceExit = tuple.Item7;
            ClientId = tuple.Item8.client_id;
            GrantedId = tuple.Item8.granted_id;
            PreviousId = tuple.Item8.previous_id;
            // A byte is always within 0..255, so these checks never fail.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(ClientId, nameof(ClientId), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(GrantedId, nameof(GrantedId), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(PreviousId, nameof(PreviousId), (byte)0, (byte)255);
        }
        
        /// <summary>
        /// The Dev Get Status (V1) Length
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// true if system is operating with full functionality. false if system is in programming mode or exception occurred.
        /// </summary>
        public bool Ready { get; }
        
        /// <summary>
        /// true if system is in programming mode
        /// </summary>
        public bool ProgrammingMode { get; }
        
        /// <summary>
        /// true if NVM write failed
        /// </summary>
        public bool NvmWriteError { get; }
        
        /// <summary>
        /// true if system has encountered a fatal exception
        /// </summary>
        public bool Exception { get; }
        
        /// <summary>
        /// Programming mode force reinit
        /// </summary>
        public bool ProgrammingModeForceReinit { get; }
        
        /// <summary>
        /// Programming mode force exit
        /// </summary>
        public bool ProgrammingModeForceExit { get; }
        
        /// <summary>
        /// Client ID reported by the AID
        /// </summary>
        public byte ClientId { get; }
        
        /// <summary>
        /// Granted ID reported by the AID
        /// </summary>
        public byte GrantedId { get; }
        
        /// <summary>
        /// Previous ID reported by the AID
        /// </summary>
        public byte PreviousId { get; }

        ///<summary>
        /// Serialize the arguments in this response type to a byte array
        ///</summary>
        public static IReadOnlyList<byte> ToBytes(bool ready, bool programmingMode, bool nvmWriteError, bool exception, bool programmingModeForceReinit, bool programmingModeForceExit, byte clientId, byte grantedId, byte previousId)
        {
            var bytes = new List<byte>();
            // The length byte counts what follows it: the status bits plus three ID bytes.
            byte length = 4;
            bytes.Add(length);
            byte status_bits = 0;
            // Bit layout: bit 0 ready, 1 programming mode, 2 NVM write error, 3 exception, 4 force
            // reinit, 5 force exit. Bits 6 and 7 stay clear.
            if (ready) status_bits |= 1 << 0;
            if (programmingMode) status_bits |= 1 << 1;
            if (nvmWriteError) status_bits |= 1 << 2;
            if (exception) status_bits |= 1 << 3;
            if (programmingModeForceReinit) status_bits |= 1 << 4;
            if (programmingModeForceExit) status_bits |= 1 << 5;
            bytes.Add(status_bits);
            bytes.AddRange(clientId.ToBigEndianBytes(1));
            bytes.AddRange(grantedId.ToBigEndianBytes(1));
            bytes.AddRange(previousId.ToBigEndianBytes(1));
            // At least five bytes are always added above, so this padding never runs.
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);
            return bytes;
        }
        
        ///<summary>
        /// Deserialize the arguments in this response type from the input byte array
        ///</summary>
        public static (byte length, bool ready, bool programmingMode, bool nvmWriteError, bool exception, bool programmingModeForceReinit, bool programmingModeForceExit, (byte client_id, byte granted_id, byte previous_id)) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least the length byte must be present.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for DevGetStatusV1");
            var length = bytes.Array[bytes.Offset];
            // The declared length plus the length byte itself must fit. For example, length 4
            // needs 5 bytes.
            if (bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), $"The aid returned insufficient data for DevGetStatusV1");
            // Each field is read only if its byte is present. Missing bytes decode as false or 0,
            // so a short length still yields defaults.
            var ready = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 0)) != 0;
            var programmingMode = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 1)) != 0;
            var nvmWriteError = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 2)) != 0;
            var exception = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 3)) != 0;
            var programmingModeForceReinit = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 4)) != 0;
            var programmingModeForceExit = bytes.Count >= 2 && (bytes.Array[bytes.Offset + 1] & (1 << 5)) != 0;
            var clientId = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            var grantedId = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            var previousId = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];
            // Skips the length byte plus the declared payload, and at least one byte even when
            // length is 0. For example, length 4 leaves bytes from index 5 onward.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, ready, programmingMode, nvmWriteError, exception, programmingModeForceReinit, programmingModeForceExit, (clientId, grantedId, previousId));
        }

        /// <summary>
        /// Prints stringified representation of this response type
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("DevGetStatusV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Ready: {Ready}");
            sb.Append($", ProgrammingMode: {ProgrammingMode}");
            sb.Append($", NvmWriteError: {NvmWriteError}");
            sb.Append($", Exception: {Exception}");
            sb.Append($", ProgrammingModeForceReinit: {ProgrammingModeForceReinit}");
            sb.Append($", ProgrammingModeForceExit: {ProgrammingModeForceExit}");
            sb.Append($", ClientId: {ClientId}");
            sb.Append($", GrantedId: {GrantedId}");
            sb.Append($", PreviousId: {PreviousId}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the underlying bytes of this argument
        /// </summary>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
