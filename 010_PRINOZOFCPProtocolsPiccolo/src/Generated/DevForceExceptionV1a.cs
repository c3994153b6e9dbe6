using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// DevForceException.V1a interface implementation
    /// </summary>
    internal class DevForceExceptionV1aCommand : IDevForceExceptionV1aCommand, IIsSupportedCommand
    {
        /// <summary>
        /// Capability number the device must report for this command to be usable; the constructor
        /// checks it against the supplied set.
        /// </summary>
        public const int CapabilityBitIndex = 43;

        /// <summary>
        /// Never assigned, so every command built here passes false as the programming-lock flag.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// The <see cref="ServiceId"/> byte of the command
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// The <see cref="CmdId"/> byte of the command
        /// </summary>
        public static byte CmdId { get; } = 15;

        /// <summary>
        /// Indicates whether or not the command is supported by the device
        /// </summary>
        public bool IsSupported { get; }

        public DevForceExceptionV1aCommand(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction; a capability set that changes later does not
            // update it.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Forces a Firmware exception (used for Firmware unit test)
        /// </summary>
        /// <param name="type">Exception cause</param>
        public Task ForceExceptionAsync(ForceExceptionTypes type)
        {
            // CreateCommand runs before the log line, so an unsupported command throws without
            // logging "Executing".
            var command = CreateCommand(type);
            _logger?.Debug($"Executing DevForceExceptionV1a(type: ForceExceptionTypes.{type})");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevForceException.V1a command
        /// </summary>
        /// <param name="type">Exception cause</param>
        public IPiccoloCommand<INullResponse> CreateCommand(ForceExceptionTypes type)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevForceExceptionV1a(type: ForceExceptionTypes.{type})");
            // The service byte travels separately; the payload starts with CmdId.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(type), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <param name="type">Exception cause</param>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes(ForceExceptionTypes type)
        {
            // Layout: CmdId, length byte, one type byte. For example, a type of 3 gives 15, 1, 3.
            var bytes = new List<byte> { CmdId };

            // Counts only the bytes after itself, so this is 1 for the single type byte.
            byte remainingByteCountTmp = 1;
            bytes.Add(remainingByteCountTmp);

            // Only the low byte of the enum value is kept, so values above 255 do not fit.
            bytes.AddRange(((int)type).ToBigEndianBytes(1));

            return bytes;
        }

        /// <summary>
        /// Parse the command's response from a byte array
        /// </summary>
        /// <param name="bytes">Byte array representation of the command's response</param>
        /// <param name="remainingBytes">Byte array of bytes remaining after command's response parsed</param>
        /// <returns>Exception cause</returns>
        public static ForceExceptionTypes FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The segment must hold at least two bytes; a shorter one fails on indexing rather
            // than with a protocol exception.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Length byte as sent; used below to find where this command ends.
            var remainingByteCount = bytes.Array[bytes.Offset + 1];

            int type;

            // If the type byte is absent, the result falls back to the enum's zero value instead
            // of throwing.
            if (bytes.Count >= 3)
            {
                type = bytes.Array[bytes.Offset + 2];
            }
            else
            {
                type = default(int);
            }

            // Skips the CmdId, the length byte and the declared length. For example, with length 1
            // and a 5-byte segment, the last 2 bytes remain.
            remainingBytes = bytes.Count > (remainingByteCount + 2) ? bytes.Skip(remainingByteCount + 2) : PiccoloProtocolExtensions.EmptyByteArray;

            return (ForceExceptionTypes)type;
        }
    }
}
