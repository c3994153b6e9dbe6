using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;
using System.Linq;
using System;
using System.Diagnostics;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Write the desired RF MAC address for the specific protocol.
    /// Return format is PiccoloNullResponse
    /// </summary>
    internal class RfWriteMacAddressV1Command : IRfWriteMacAddressV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Writing a MAC address is the only command in this set that requires the programming
        /// lock.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = true;

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Capability which indicates whether the command is supported.
        /// </summary>
        public const int CapabilityBitIndex = 6;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;


        /// <summary>
        /// Service Id.
        /// </summary>
        public static byte ServiceId { get; } = (byte)0x02;

        /// <summary>
        /// Command Id.
        /// </summary>
        public static byte CmdId { get; } = (byte)0x13;

        /// <summary>
        /// Subcommand Id.
        /// </summary>
        public static byte SubcmdId { get; } = (byte)0x06;

        /// <summary>
        /// Creates a new <see cref="RfWriteMacAddressV1Command"/> instance.
        /// </summary>
        /// <param name="commandProcessor">Instance of PiccoloCommandProcessor</param>
        /// <param name="capabilities">Set of the capabilities indexes supported.</param>
        /// <param name="logger">Optional logger.</param>
		public RfWriteMacAddressV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // IsSupported is fixed at construction. A later change to the capability set does not
            // affect this instance.
            IsSupported = capabilities.Contains(RfWriteMacAddressV1Command.CapabilityBitIndex);
        }

        /// <summary>
        /// Write the desired RF MAC address for the specific protocol.
        /// This command execute the command and returns Task.
        /// </summary>
        /// <param name="type">The RF device MAC address to be updated.
        /// </param>
        /// <param name="data">MAC Address data bytes
        /// </param>
        public Task WriteMacAddressAsync(RfMacAddressTypesV1 type, IReadOnlyList<byte> data)
        {
            var command = this.CreateCommand(type, data);
            // The message is formatted before the call, so if data is null, the extension must
            // handle null or this throws before CreateCommand's own check.
            _logger?.Debug($"Executing RfWriteMacAddressV1(type: RfMacAddressTypesV1.{type}, data: {data.ToHexString(" ")})");
            return _commandProcessor.ExecuteCommandAsync(command);
		}

		/// <summary>
		/// Creates the command.
		/// </summary>
		public IPiccoloCommand<INullResponse> CreateCommand(RfMacAddressTypesV1 type, IReadOnlyList<byte> data)
		{
			// Support is checked first, so an unsupported device throws
			// PiccoloProtocolCommandException regardless of the arguments.
			if (!IsSupported)
			{
				throw new PiccoloProtocolCommandException("Command not supported");
			}

            data.ThrowIfNull(nameof(data));

			// A MAC address must be exactly 6 bytes. Both shorter and longer buffers are rejected.
			if (data.Count != 6)
			{
			    throw new ArgumentOutOfRangeException(nameof(data), FormattableString.Invariant($"Invalid {nameof(data)} length of '{data.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
			}

            _logger?.Debug($"Creating RfWriteMacAddressV1(type: RfMacAddressTypesV1.{type}, data: {data.ToHexString(" ")})");
            // ServiceId 0x02 selects the service. The payload that follows carries only cmd id,
            // subcmd id, type and data.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(type, data), _isProgrammingLockRequired);
		}

        /// <summary>
        /// Encode RfWriteMacAddressV1Command to byte array.
        /// </summary>
        /// <param name="type">The RF device MAC address to be updated. </param>
        /// <param name="data">MAC Address data bytes </param>
        /// <returns>Encoded RfWriteMacAddressV1Command</returns>
        public static IReadOnlyList<byte> ToBytes(RfMacAddressTypesV1 type, IReadOnlyList<byte> data)
        {
            // Layout: 0x13, 0x06, type (1 byte), then 6 MAC bytes, for 9 bytes in all.
            var response = new List<byte>(); // Create response buffer

            // cmd id
            response.Add(0x13);
            // Sub cmd id
            response.Add(0x06);

            response.AddRange(((int)type).ToBigEndianBytes(PiccoloProtocolExtensions.Sizes.byteLength1));

            // The length is checked again because ToBytes is public and static and can be called
            // without CreateCommand.
            if (data.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(data), FormattableString.Invariant($"Invalid {nameof(data)} length of '{data.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
            }

            response.AddRange(data);

            return response;
        }

        /// <summary>
        /// Decode the RfWriteMacAddressV1Command from byte array and returns its fields.
        /// Any remaining bytes is returned so that processing can continue.
        /// </summary>
        /// <param name="bytes">Encoded RfWriteMacAddressV1Command</param>
        /// <param name="remainingBytes">Any remaining bytes after parsing this command.</param>
        /// <exception cref="PiccoloProtocolCommandException">Thrown when command deserialization fails.</exception>
        public static (RfMacAddressTypesV1 type, IReadOnlyList<byte> data) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmd id
            const int cmdIdIndex = 0;

            // Indexing goes through the underlying array plus the offset, so reading past Count is
            // not caught by the segment itself.
            if (bytes.Array[bytes.Offset + (cmdIdIndex)] != RfWriteMacAddressV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Sub cmd id
            const int subcmdIdIndex = 1;

            if (bytes.Array[bytes.Offset + (subcmdIdIndex)] != RfWriteMacAddressV1Command.SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // type
            const int typeIndex = 2;
            const int typeDataBitWidth = 8;
            const int typeByteLength = typeDataBitWidth / PiccoloProtocolExtensions.BitByteWidth;
            // type
            var type = (RfMacAddressTypesV1)(bytes.Array[bytes.Offset + (typeIndex)]);
            // data
            const int dataIndex = typeIndex + typeByteLength;
            const int dataDataBitWidth = 48;
            const int dataByteLength = dataDataBitWidth / PiccoloProtocolExtensions.BitByteWidth;
            // data
            var dataArray = bytes.TakeRange(dataIndex, dataIndex + dataByteLength).ToArray();
            // TakeRange can return fewer bytes on a short buffer. This turns that into an explicit
            // range error instead of a truncated address.
            if (dataArray.Length < dataByteLength)
            {
                throw new ArgumentOutOfRangeException("data", FormattableString.Invariant($"Bytes count is less than expected array length {dataByteLength}."));
            }
            var data = dataArray;

            // After the fixed 9-byte command, any bytes left over belong to the next message.
            remainingBytes = bytes.Count > dataIndex + dataByteLength ? bytes.Skip(dataIndex + dataByteLength) : PiccoloProtocolExtensions.EmptyByteArray;

            return (type, data);
        }
    }
}
