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
    /// DevForceException.V1 interface implementation
    /// </summary>
    internal class DevForceExceptionV1Command : IDevForceExceptionV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This is 38, the same number DevGetAccessPointCapabilitiesV1 checks, so one capability
        /// turns on both commands.
        /// </summary>
        public const int CapabilityBitIndex = 38;

        /// <summary>
        /// Never assigned, so the programming-lock flag is always false.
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

        /// <summary>
        /// The set must not be null; Contains is called on it without a check.
        /// </summary>
        public DevForceExceptionV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once here and not re-evaluated later.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Forces a Firmware exception (used for Firmware unit test)
        /// </summary>
        public Task ForceExceptionAsync()
        {
            // An unsupported command throws here before anything is logged or sent.
            var command = CreateCommand();
            _logger?.Debug($"Executing DevForceExceptionV1()");
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Creates a <see cref="IPiccoloCommand"/> for the DevForceException.V1 command
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating DevForceExceptionV1()");
            // Shares ServiceId 2 and CmdId 15 with V1a; the two differ only in the length byte and
            // the payload.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Serialize the command into a byte array
        /// </summary>
        /// <returns>Byte array representation of the command</returns>
        public static IReadOnlyList<byte> ToBytes()
        {
            // Layout: CmdId, then a length byte of 0, giving 15, 0.
            var bytes = new List<byte> { CmdId };

            byte remainingByteCountTmp = 0;
            bytes.Add(remainingByteCountTmp);

            return bytes;
        }

        /// <summary>
        /// Parse the command's response from a byte array
        /// </summary>
        /// <param name="bytes">Byte array representation of the command's response</param>
        /// <param name="remainingBytes">Byte array of bytes remaining after command's response parsed</param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // At least two bytes are needed; fewer cause an index error.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var remainingByteCount = bytes.Array[bytes.Offset + 1];

            // Skips the CmdId, the length byte and the declared length. For example, a segment of
            // 15, 0, 7 leaves just the 7.
            remainingBytes = bytes.Count > (remainingByteCount + 2) ? bytes.Skip(remainingByteCount + 2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
