using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;
using System;
using System.Diagnostics;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using System.Linq;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Return format is RicGetControlFlagsV1Response
    /// </summary>
    internal class RicGetControlFlagsV1Command : IRicGetControlFlagsV1Command, IIsSupportedCommand
    {
        private readonly bool _isProgrammingLockRequired = false;

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public const int CapabilityBitIndex = 3;

        /// <summary>
        /// Both commands log and route through the same processor. The logger may be null.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;


        /// <summary>
        /// Service Id.
        /// </summary>
        public static byte ServiceId { get; } = (byte)0x02;

        /// <summary>
        /// Command Id.
        /// </summary>
        public static byte CmdId { get; } = (byte)0x16;

        /// <summary>
        /// Subcommand Id.
        /// </summary>
        public static byte SubcmdId { get; } = (byte)0x03;

        /// <summary>
        /// Creates a new <see cref="RicGetControlFlagsV1Command"/> instance.
        /// </summary>
        /// <param name="commandProcessor">Instance of PiccoloCommandProcessor</param>
        /// <param name="capabilities">Set of the capabilities indexes supported.</param>
        /// <param name="logger">Optional logger.</param>
		public RicGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Capability bit 3 selects this version, even though it sends the same bytes as the
            // V1a command.
            IsSupported = capabilities.Contains(RicGetControlFlagsV1Command.CapabilityBitIndex);
        }

        /// <summary>
        /// This command execute the command and returns Task<IRicGetControlFlagsV1Response>
        /// </summary>
        public Task<IRicGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing RicGetControlFlagsV1()");
            // The returned task completes with the response that ResponseDecoder parses.
            return _commandProcessor.ExecuteCommandAsync(command);
		}

        /// <summary>
        /// This Anti Expiration (AID) output doesn't need to be decoded until whole message is received.
        /// </summary>
        /// <param name="responseFromAid">.</param>
        /// <param name="remainingBytes">Any remaining unneeded bytes after parsing. Should be empty.</param>
        private IRicGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // This is the instance adapter that binds the logger, so the processor can call a
            // two-argument decoder.
            return RicGetControlFlagsV1Command.DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

        /// <summary>
        /// This takes the decoded Anti Expiration (AID) output and returns it parsed into a response.
        /// </summary>
        /// <param name="responseFromAid">.</param>
        /// <param name="remainingBytes">Any remaining unneeded bytes after parsing. Should be empty.</param>
        /// <param name="logger">Optional logger.</param>
        public static IRicGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // Parsing and its exceptions belong to RicGetControlFlagsV1Response. Decoded results
            // are logged only when a logger is supplied.
            var result = new RicGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

		/// <summary>
		/// Creates the command.
		/// </summary>
		public IPiccoloCommand<IRicGetControlFlagsV1Response> CreateCommand()
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

            _logger?.Debug($"Creating RicGetControlFlagsV1()");
            // The programming lock is false here, so this query does not contend with writes like
            // the MAC address command.
            return new ExtendedPacketizationPiccoloCommand<IRicGetControlFlagsV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}

        /// <summary>
        /// Encode RicGetControlFlagsV1Command to byte array.
        /// </summary>
        /// <returns>Encoded RicGetControlFlagsV1Command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The wire bytes are identical to the V1a command: 0x16, 0x03.
            var response = new List<byte>(); // Create response buffer

            // cmd id
            response.Add(0x16);
            // Sub cmd id
            response.Add(0x03);

            return response;
        }

        /// <summary>
        /// Decode the RicGetControlFlagsV1Command from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RicGetControlFlagsV1Command</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this command.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmd id
            const int cmdIdIndex = 0;

            if (bytes.Array[bytes.Offset + (cmdIdIndex)] != RicGetControlFlagsV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Sub cmd id
            const int subcmdIdIndex = 1;

            if (bytes.Array[bytes.Offset + (subcmdIdIndex)] != RicGetControlFlagsV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The command is a fixed 2 bytes. An exactly 2-byte input yields an empty remainder.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
