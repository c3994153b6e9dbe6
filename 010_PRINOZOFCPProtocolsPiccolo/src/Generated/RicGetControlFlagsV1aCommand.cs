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
    /// This command should not be used for new designs.  It is highly deprecated.
    /// Return format is RicGetControlFlagsV1aResponse
    /// </summary>
    internal class RicGetControlFlagsV1aCommand : IRicGetControlFlagsV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// This is a read-only query and takes no programming lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public const int CapabilityBitIndex = 9;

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
        /// Creates a new <see cref="RicGetControlFlagsV1aCommand"/> instance.
        /// </summary>
        /// <param name="commandProcessor">Instance of PiccoloCommandProcessor</param>
        /// <param name="capabilities">Set of the capabilities indexes supported.</param>
        /// <param name="logger">Optional logger.</param>
		public RicGetControlFlagsV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // This shares cmd and subcmd ids (0x16, 0x03) with RicGetControlFlagsV1Command. Only
            // the capability bit, 9 here versus 3 there, tells them apart.
            IsSupported = capabilities.Contains(RicGetControlFlagsV1aCommand.CapabilityBitIndex);
        }

        /// <summary>
        /// This command should not be used for new designs.  It is highly deprecated.
        /// This command execute the command and returns Task<IRicGetControlFlagsV1aResponse>
        /// </summary>
        public Task<IRicGetControlFlagsV1aResponse> GetControlFlagsAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing RicGetControlFlagsV1a()");
            return _commandProcessor.ExecuteCommandAsync(command);
		}

        /// <summary>
        /// This command should not be used for new designs.  It is highly deprecated.
        /// This Anti Expiration (AID) output doesn't need to be decoded until whole message is received.
        /// </summary>
        /// <param name="responseFromAid">.</param>
        /// <param name="remainingBytes">Any remaining unneeded bytes after parsing. Should be empty.</param>
        private IRicGetControlFlagsV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            // Passed to the command as its decoder, so parsing is deferred until the full response
            // has been received.
            return RicGetControlFlagsV1aCommand.DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
		}

        /// <summary>
        /// This command should not be used for new designs.  It is highly deprecated.
        /// This takes the decoded Anti Expiration (AID) output and returns it parsed into a response.
        /// </summary>
        /// <param name="responseFromAid">.</param>
        /// <param name="remainingBytes">Any remaining unneeded bytes after parsing. Should be empty.</param>
        /// <param name="logger">Optional logger.</param>
        public static IRicGetControlFlagsV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The constructor throws ArgumentOutOfRangeException when the response is empty or
            // shorter than its length byte declares.
            var result = new RicGetControlFlagsV1aResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

		/// <summary>
		/// Creates the command.
		/// </summary>
		public IPiccoloCommand<IRicGetControlFlagsV1aResponse> CreateCommand()
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

            _logger?.Debug($"Creating RicGetControlFlagsV1a()");
            // Unlike the null and set-of-ints commands, this one supplies its own decoder for the
            // typed response.
            return new ExtendedPacketizationPiccoloCommand<IRicGetControlFlagsV1aResponse>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
		}

        /// <summary>
        /// Encode RicGetControlFlagsV1aCommand to byte array.
        /// </summary>
        /// <returns>Encoded RicGetControlFlagsV1aCommand</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            var response = new List<byte>(); // Create response buffer

            // cmd id
            response.Add(0x16);
            // Sub cmd id
            response.Add(0x03);

            return response;
        }

        /// <summary>
        /// Decode the RicGetControlFlagsV1aCommand from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RicGetControlFlagsV1aCommand</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this command.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmd id
            const int cmdIdIndex = 0;

            if (bytes.Array[bytes.Offset + (cmdIdIndex)] != RicGetControlFlagsV1aCommand.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Sub cmd id
            const int subcmdIdIndex = 1;

            if (bytes.Array[bytes.Offset + (subcmdIdIndex)] != RicGetControlFlagsV1aCommand.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The command is a fixed 2 bytes. Any trailing bytes are returned as remaining.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
