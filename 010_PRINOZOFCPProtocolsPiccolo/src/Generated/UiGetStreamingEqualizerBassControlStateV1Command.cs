/*
 * Builds and runs the request that reads the streaming EQ bass settings. It shares the service,
 * command and subcommand bytes with the streaming control state requests and is told apart only by
 * the ObjectId in payload bytes three and four. Unlike those commands, it decides support from the
 * capability set alone, with no protocol version check. GetStreamingControlStateAsync creates the
 * command and passes it to the processor, and ResponseDecoder turns the reply into a
 * UiGetStreamingEqualizerBassControlStateV1Response through the static DecodeResponseFromAid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// No protocol version is taken or stored, unlike the streaming control state commands.
    /// </summary>
    internal class UiGetStreamingEqualizerBassControlStateV1Command : IUiGetStreamingEqualizerBassControlStateV1Command, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x12;
        public static byte SubcmdId { get; } = 0x09;
        /// <summary>
        /// This object id is the only request byte that separates this command from the streaming
        /// control state commands.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingEqualizerBassControl;
        /// <summary>
        /// The constructor checks the literal 15, which matches this constant.
        /// </summary>
        public const int CapabilityBitIndex = 15;
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

/// <summary>
/// Constructor for UiGetStreamingEqualizerBassControlStateV1Command
/// </summary>
/// <param name="commandProcessor">Interface to a CommandProcessor utilized to execute a command's with the device</param>
/// <param name="capabilities">Set of supported capabilities reported by the device</param>
/// <param name="logger">An optional logger supporting logging at the debug and warning levels</param>
        public UiGetStreamingEqualizerBassControlStateV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The capabilities argument is read directly, so it must be non-null, and support
            // never changes after construction.
            IsSupported = capabilities.Contains(15);
        }

        /// <summary>
/// This command retrieves the current audio stream EQ Bass settings.
/// </summary>
        public Task<IUiGetStreamingEqualizerBassControlStateV1Response> GetStreamingEqualizerBassControlStateAsync()
        {
            // An unsupported command throws here, synchronously, before the debug line is logged.
            var command = CreateCommand(); 
            _logger?.Debug("Executing UiGetStreamingEqualizerBassControlStateV1()");
            // The Task comes straight from the processor, and CancellationToken.None means it
            // cannot be cancelled through this call.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// Supplies the instance logger so the processor can call the static decoder through a
        /// two-argument delegate.
        /// </summary>
        private IUiGetStreamingEqualizerBassControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => 
            DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes the response to UiGetStreamingEqualizerBassControlStateV1(), the current audio stream EQ Bass settings.
        /// </summary>
        /// <param name="responseFromAid"></param>
        /// <param name="remainingBytes"></param>
        /// <param name="logger">Optional logger to use during encoding</param>
        public static IUiGetStreamingEqualizerBassControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor both decodes the fields and reports through remainingBytes
            // whatever follows the decoded struct.
            var response = new UiGetStreamingEqualizerBassControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IUiGetStreamingEqualizerBassControlStateV1Response> CreateCommand()
        {
            // The check runs on every send, since GetStreamingEqualizerBassControlStateAsync
            // builds the command through this method.
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating UiGetStreamingEqualizerBassControlStateV1()");

            return new ExtendedPacketizationPiccoloCommand<IUiGetStreamingEqualizerBassControlStateV1Response>(
                (PiccoloServiceType)ServiceId, 
                ToBytes(), 
                isProgrammingLockRequired: _isProgrammingLockRequired,
                responseDecodingFunc: ResponseDecoder);
        }

        /// <summary>
        /// Example: 0x12, 0x09, then ObjectId as two big-endian bytes, giving a four-byte payload.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() => new List<byte> { CmdId, SubcmdId }.Concat(((int)ObjectId).ToBigEndianBytes(2)).ToList();

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // A payload that carries the streaming control ObjectId passes the first two checks
            // and fails on the third.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (int)ObjectId) throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // Example: a five-byte segment yields its last byte, while exactly four bytes yield
            // the shared empty array.
            remainingBytes = (bytes.Count > 2 + 2) ? bytes.Skip(2 + 2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }
}
