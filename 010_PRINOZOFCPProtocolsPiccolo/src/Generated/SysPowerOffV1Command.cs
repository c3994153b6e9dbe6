/*
 * Builds the system power-off request, in which a single flag chooses ship mode, and parses such
 * requests back from bytes. Support depends on capability bit 35, while the subcommand is the
 * separate value 0x1C. PowerOffAsync passes shipMode through CreateCommand to ToBytes and sends
 * the result as a null-response command, so the caller learns only whether the exchange completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class SysPowerOffV1Command : ISysPowerOffV1Command, IIsSupportedCommand
    {
        public const int CapabilityBitIndex = 35;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysPowerOffV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// An unsupported command throws from CreateCommand before the execution is logged.
        /// </summary>
        public Task PowerOffAsync(bool shipMode)
        {
            var command = this.CreateCommand(shipMode);
            _logger?.Debug($"Executing SysPowerOffV1(shipMode: {shipMode})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        public IPiccoloCommand<INullResponse> CreateCommand(bool shipMode)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug($"Creating SysPowerOffV1(shipMode: {shipMode})");
            return new ExtendedPacketizationPiccoloCommandWithNullResponse((PiccoloServiceType)ServiceId,
                ToBytes(shipMode), _isProgrammingLockRequired);
        }

        /// <summary>
        /// Writes four bytes: command, subcommand, a length byte of 1, and the flags byte.
        /// ToBytes(true) gives 10 1C 01 01; ToBytes(false) gives 10 1C 01 00.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool shipMode)
        {
            var bytes = new List<byte>
            {
                CmdId,
                SubcmdId
            };
            const byte requestLen = 1;
            bytes.Add(requestLen);
            byte powerOffCtlFlags = 0;
            if (shipMode) powerOffCtlFlags |= 1;
            bytes.Add(powerOffCtlFlags);
            return bytes;
        }

        public static bool FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            // Only the low four bits of the third byte count as the length, so respLen ranges from
            // 0 to 15.
            var respLen = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F) /* 4 bits */;
            // With only three bytes there is no flags byte, and shipMode comes out false.
            var powerOffCtlFlags = bytes.Count >= 4 ? bytes.Array[bytes.Offset + 3] : default;
            var shipMode = bytes.Count >= 4 && (powerOffCtlFlags & 0x01) != 0;

            // Skips the three header bytes plus respLen. For 10 1C 01 01, the count of 4 is not
            // above 4, so the empty array is returned.
            remainingBytes = bytes.Count > (respLen + 3) ? bytes.Skip(respLen + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return shipMode;
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x10;

        public static byte SubcmdId { get; } = 0x1C;
    }
}
