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
    /// Returns RIC capabilities bit map
    /// </summary>
    internal class RicGetCapabilitiesV1Command : IRicGetCapabilitiesV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// A read-only query, so no programming lock is required.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public const int CapabilityBitIndex = 1;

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
        public static byte SubcmdId { get; } = (byte)0x01;

        /// <summary>
        /// Creates a new <see cref="RicGetCapabilitiesV1Command"/> instance.
        /// </summary>
        /// <param name="commandProcessor">Instance of PiccoloCommandProcessor</param>
        /// <param name="capabilities">Set of the capabilities indexes supported.</param>
        /// <param name="logger">Optional logger.</param>
		public RicGetCapabilitiesV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Capability bit 1 gates the capabilities query itself. The device's capability set
            // must already be known before this can be sent.
            IsSupported = capabilities.Contains(RicGetCapabilitiesV1Command.CapabilityBitIndex);
        }

        /// <summary>
        /// Returns RIC capabilities bit map
        ///  This command execute the command and returns Task<ISet<int>>
        /// </summary>
        public Task< ISet<int> > GetCapabilitiesAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug($"Executing RicGetCapabilitiesV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
		}

		/// <summary>
		/// Creates the command.
		/// </summary>
		public IPiccoloCommand< ISet<int> > CreateCommand()
		{
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

            _logger?.Debug($"Creating RicGetCapabilitiesV1()");
            // The response is decoded as a set of capability bit indexes, the same form used for
            // the capabilities passed to constructors.
            return new ExtendedPacketizationPiccoloCommandReturningSetOfInts((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
		}

        /// <summary>
        /// Encode RicGetCapabilitiesV1Command to byte array.
        /// </summary>
        /// <returns>Encoded RicGetCapabilitiesV1Command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // The payload is only cmd id 0x16 and subcmd 0x01. There are no arguments.
            var response = new List<byte>(); // Create response buffer

            // cmd id
            response.Add(0x16);
            // Sub cmd id
            response.Add(0x01);

            return response;
        }

        /// <summary>
        /// Decode the RicGetCapabilitiesV1Command from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RicGetCapabilitiesV1Command</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this command.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmd id
            const int cmdIdIndex = 0;

            if (bytes.Array[bytes.Offset + (cmdIdIndex)] != RicGetCapabilitiesV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Sub cmd id
            const int subcmdIdIndex = 1;

            if (bytes.Array[bytes.Offset + (subcmdIdIndex)] != RicGetCapabilitiesV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // The command is a fixed 2 bytes. Anything after that is left for further parsing.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
