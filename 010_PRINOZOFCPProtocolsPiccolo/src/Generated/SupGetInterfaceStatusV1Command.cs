/*
 * Sends the interface-status query for one interface index to Piccolo service 0x01 and decodes the
 * reply. GetInterfaceStatusAsync takes the command from CreateCommand, which requires capability
 * bit 7 and an index from 0 to 4, and runs it on the command processor. The command carries
 * ResponseDecoder, which forwards to the static DecodeResponseFromAid so the reply becomes a
 * SupGetInterfaceStatusV1Response, logged through the same logger. ToBytes and FromBytes handle
 * the two-byte request 06 followed by the index.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;


    internal class SupGetInterfaceStatusV1Command : ISupGetInterfaceStatusV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 7;
        /// <summary>
        /// Never assigned, so it stays false and the command is built with the programming-lock
        /// flag off.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SupGetInterfaceStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public static byte ServiceId { get; } = 0x01;

        public static byte CmdId { get; } = 0x06;  // 6

        public bool IsSupported { get; }

        public Task<ISupGetInterfaceStatusV1Response> GetInterfaceStatusAsync(byte index)
        {
            var command = this.CreateCommand(index);
            _logger?.Debug($"Executing SupGetInterfaceStatusV1(index: {index})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Binds this command's logger to the static decoder, and the decoder's remaining bytes go
        /// back through the out parameter.
        /// </summary>
        private ISupGetInterfaceStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static so a reply can be decoded without a command instance. With a null logger nothing
        /// is logged.
        /// </summary>
        public static ISupGetInterfaceStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new SupGetInterfaceStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<ISupGetInterfaceStatusV1Response> CreateCommand(byte index)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // The index is limited to 0..4 before any bytes are built, so index 5 is rejected here
            // rather than sent.
            index.ThrowIfOutOfBounds(nameof(index), 0x00, 0x04);
            _logger?.Debug($"Creating SupGetInterfaceStatusV1(index: {index})");

            return new ExtendedPacketizationPiccoloCommand<ISupGetInterfaceStatusV1Response>((PiccoloServiceType)ServiceId, ToBytes(index), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(byte index)
        {
            var bytes = new List<byte>
         {
            // cmdId
            0x06,

            // index
            };

            // Example: index 2 gives the request 06 02.
            bytes.AddRange(index.ToBigEndianBytes(1));


            return bytes;
        }

        /// <summary>
        /// Reads the index from the second byte without checking Count, so the segment must hold
        /// both request bytes.
        /// </summary>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // index
            var index = bytes.Array[bytes.Offset + 1];

            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;

            return index;
        }
    }
}
