/*
 * Requests the WiCros Tx battery status and turns the reply into an
 * ISysGetWiCrosTxBatteryStatusV1Response. The constructor checks for capability bit 26.
 * GetWiCrosTxBatteryStatusAsync builds the request through CreateCommand and passes it to the
 * command processor, which decodes the reply with ResponseDecoder. All parsing of the reply
 * happens in the SysGetWiCrosTxBatteryStatusV1Response constructor, so the length checks and the
 * level range check live there.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [SuppressMessage("ReSharper", "ArrangeObjectCreationWhenTypeEvident")]
    internal class SysGetWiCrosTxBatteryStatusV1Command : ISysGetWiCrosTxBatteryStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Also serves as the subcommand byte, so the request is 0x10 followed by 26 (0x1A).
        /// </summary>
        public const int CapabilityBitIndex = 26;

        public bool IsSupported { get; }

        /// <summary>
        /// Not assigned anywhere, so it is false for this command.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public SysGetWiCrosTxBatteryStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// An unsupported command throws from CreateCommand before any Task is created.
        /// </summary>
        public Task<ISysGetWiCrosTxBatteryStatusV1Response> GetWiCrosTxBatteryStatusAsync()
        {
            var command = this.CreateCommand();
            _logger?.Debug("Executing SysGetWiCrosTxBatteryStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ISysGetWiCrosTxBatteryStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes) =>
            DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Hands the whole segment to the response constructor, which consumes its length-prefixed
        /// block and sets remainingBytes. Exceptions from that parsing, including one for a level
        /// above 100, propagate to the caller.
        /// </summary>
        public static ISysGetWiCrosTxBatteryStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new SysGetWiCrosTxBatteryStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<ISysGetWiCrosTxBatteryStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating SysGetWiCrosTxBatteryStatusV1()");
            // ResponseDecoder is the callback the processor applies to the reply bytes.
            return new ExtendedPacketizationPiccoloCommand<ISysGetWiCrosTxBatteryStatusV1Response>(
                (PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
            {
                CmdId,
                SubcmdId
            };
        }

        /// <summary>
        /// Parses the two-byte request, checking the command and subcommand, and returns whatever
        /// follows, or the empty array.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            remainingBytes =
                bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x10;

        public static byte SubcmdId { get; } = CapabilityBitIndex;
    }
}
