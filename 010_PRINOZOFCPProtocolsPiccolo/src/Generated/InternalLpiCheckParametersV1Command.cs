/*
 * Sends a raw parameter bitstream under command 76 and decodes a two-byte value that the code
 * names crc. CheckParametersAsync gets a command from CreateCommand, which requires capability bit
 * 12 and a non-null bitstream. The command pairs the bytes from ToBytes with ResponseDecoder, and
 * the injected processor executes it. The static DecodeResponseFromAid reads the reply, and
 * FromBytes splits a request frame back into its bitstream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiCheckParametersV1Command: IInternalLpiCheckParametersV1Command
    {
        /// <summary>
        /// Capability bit whose presence sets IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 12;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }
        public static byte ServiceId { get; } = 2;
        /// <summary>
        /// Unlike the subcommand-based requests, this one has only a command byte and no length
        /// byte.
        /// </summary>
        public static byte CmdId { get; } = 76;
        
        public InternalLpiCheckParametersV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            this._commandProcessor = commandProcessor; 
            this._logger = logger;
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        public Task<ushort> CheckParametersAsync(IReadOnlyList<byte> specBitstream)
        {
            var command =  CreateCommand(specBitstream);
            // The whole bitstream is logged as space-separated hex, so large inputs produce long
            // log lines.
            _logger?.Debug($"Executing LpiCheckParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command, default);
        }

        private ushort ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);            
        }
        
        public static ushort DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = default)
        {
            // The reply must hold at least the two bytes of the result.
            if(responseFromAid.Count < (2))
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to LpiCheckParametersV1");
            
            if (responseFromAid.Count < 2) throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for LpiCheckParametersV1");
            // GetUInt16 reads the result from offsets 0 and 1; the true flag selects its
            // byte-order mode.
            var crc = responseFromAid.GetUInt16(0, true);
            
            logger?.Debug($"Decoded LpiCheckParametersV1Response(crc: {crc})");
            
            // Bytes after the first two are returned as the remainder, e.g. a 5-byte reply leaves
            // 3.
            remainingBytes = responseFromAid.Count > 2 ? responseFromAid.Skip( 2) : PiccoloProtocolExtensions.EmptyByteArray;
            return crc;
            
        }

        public IPiccoloCommand<ushort> CreateCommand(IReadOnlyList<byte> specBitstream)
        {
            if (!IsSupported) throw  new PiccoloProtocolCommandException($"Command not supported");
            // The support check runs first, so an unsupported device reports that error even for a
            // null bitstream.
            specBitstream.ThrowIfNull(nameof(specBitstream));
            _logger?.Debug($"Creating LpiCheckParametersV1(specBitstream: {specBitstream.ToHexString(" ")})");
            return new ExtendedPacketizationPiccoloCommand<ushort>((PiccoloServiceType) ServiceId, ToBytes(specBitstream), _isProgrammingLockRequired, ResponseDecoder);
        }
        
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> specBitstream)
        {
            // The bitstream follows the command byte directly, with no length prefix; [0xAA, 0xBB]
            // gives [76, 0xAA, 0xBB].
            var bytes = new List<byte>{CmdId};
            bytes.AddRange(specBitstream);
            return bytes;
        }
        
        public static IReadOnlyList<byte> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] !=  CmdId) throw new PiccoloProtocolCommandException( "Unexpected cmdId value");
            // With no length field, every byte after the command byte is taken as the bitstream.
            var specBitstream= bytes.Skip(1).ToArray();
            
            // The bitstream already spans the rest of the frame, so this condition is false and
            // remainingBytes is the shared empty array.
            remainingBytes = bytes.Count > (1 + specBitstream.Length) ? bytes.Skip( (1 + specBitstream.Length)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (specBitstream);
        }
    }
}
