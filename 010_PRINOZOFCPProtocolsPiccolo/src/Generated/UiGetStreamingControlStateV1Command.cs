/*
 * Builds and runs a single request that reads the streaming control state. ToBytes lays out the
 * payload, CreateCommand wraps it with the service type and the ResponseDecoder delegate, and
 * GetStreamingControlStateAsync hands the command to the injected processor. ResponseDecoder
 * forwards to the static DecodeResponseFromAid, which builds a
 * UiGetStreamingControlStateV1Response and logs it. IsSupported is fixed in the constructor, and
 * CreateCommand throws when it is false, so every send path checks it first. FromBytes goes the
 * other way, checking a received payload header and returning the bytes that follow it.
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
    /// The static members describe the wire layout and need no instance, so FromBytes, ToBytes and
    /// DecodeResponseFromAid can run without a processor.
    /// </summary>
    internal class UiGetStreamingControlStateV1Command : IUiGetStreamingControlStateV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Cast to PiccoloServiceType in CreateCommand, so it travels beside the payload rather
        /// than inside the bytes from ToBytes.
        /// </summary>
        public static byte ServiceId { get; } = 0x02;
        /// <summary>
        /// CmdId and SubcmdId are the first two payload bytes, and FromBytes rejects a payload
        /// whose first two bytes differ.
        /// </summary>
        public static byte CmdId { get; } = 0x12;
        public static byte SubcmdId { get; } = 0x09;
        /// <summary>
        /// Written as two big-endian bytes after SubcmdId, and compared as a 16-bit value when
        /// decoding.
        /// </summary>
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.StreamingControl;
        /// <summary>
        /// The constructor tests the same index as the literal 9 rather than through this constant.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly Version _protocolVersion;

/// <summary>
/// Constructor for UiGetStreamingControlStateV1Command
/// </summary>
/// <param name="protocolVersion">Negotiated protocol version between the device and the host</param>
/// <param name="commandProcessor">Interface to a CommandProcessor utilized to execute a command's with the device</param>
/// <param name="capabilities">Set of supported capabilities reported by the device</param>
/// <param name="logger">An optional logger supporting logging at the debug and warning levels</param>
        public UiGetStreamingControlStateV1Command(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            _protocolVersion = protocolVersion;
            var enabledInDefaultVersion = _protocolVersion.CompareProtocolVersions(new Version(0, 19, 0, 0)) >= 0;
            IsSupported = !enabledInDefaultVersion && capabilities.Contains(9);
        }

        /// <summary>
/// This command retrieves the current streaming control state.
/// </summary>
        public Task<IUiGetStreamingControlStateV1Response> GetStreamingControlStateAsync()
        {
            // CreateCommand runs first, so an unsupported command throws synchronously from this
            // method, before the debug line and before any Task exists.
            var command = CreateCommand(); 
            _logger?.Debug("Executing UiGetStreamingControlStateV1()");
            // With CancellationToken.None a caller cannot cancel through this method, and the
            // processor's Task is returned without awaiting.
            return _commandProcessor.ExecuteCommandAsync(command, CancellationToken.None);
        }

        /// <summary>
        /// An instance wrapper that matches the decoder delegate shape and supplies this command's
        /// logger to the static decoder.
        /// </summary>
        private IUiGetStreamingControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => 
            DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes the response to UiGetStreamingControlStateV1(), the current streaming control state.
        /// </summary>
        /// <param name="responseFromAid"></param>
        /// <param name="remainingBytes"></param>
        /// <param name="logger">Optional logger to use during encoding</param>
        public static IUiGetStreamingControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new UiGetStreamingControlStateV1Response(responseFromAid, out remainingBytes);
            // The logged text comes from the response's ToString, which includes the raw bytes as
            // hex.
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IUiGetStreamingControlStateV1Response> CreateCommand()
        {
            if (!IsSupported) throw new PiccoloProtocolCommandException("Command not supported");
            _logger?.Debug("Creating UiGetStreamingControlStateV1()");

            return new ExtendedPacketizationPiccoloCommand<IUiGetStreamingControlStateV1Response>(
                (PiccoloServiceType)ServiceId, 
                ToBytes(), 
                isProgrammingLockRequired: _isProgrammingLockRequired,
                responseDecodingFunc: ResponseDecoder);
        }

        /// <summary>
        /// Example: the result is [0x12, 0x09, high byte of ObjectId, low byte of ObjectId], four
        /// bytes in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes() => new List<byte> { CmdId, SubcmdId }.Concat(((int)ObjectId).ToBigEndianBytes(2)).ToList();

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The header bytes are checked in order, so a wrong CmdId is reported before SubcmdId
            // or ObjectId.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (int)ObjectId) throw new PiccoloProtocolCommandException("Unexpected objectId value");

            // Example: a six-byte segment yields its last two bytes, while a segment of exactly
            // four bytes yields the shared empty array.
            remainingBytes = (bytes.Count > 2 + 2) ? bytes.Skip(2 + 2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

    }
}
