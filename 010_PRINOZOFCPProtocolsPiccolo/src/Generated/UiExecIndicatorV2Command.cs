/*
 * Builds, sends and parses the UiExecIndicatorV2 request, which asks a device to run an indicator
 * selected by flags and an indicator id. ExecIndicatorAsync calls CreateCommand, which checks
 * support, encodes the arguments with ToBytes and wraps them in an extended-packetization command
 * that carries ResponseDecoder. The command processor executes that object and returns the decoded
 * UiExecIndicatorV2Response. FromBytes reverses ToBytes, so a captured request can be unpacked and
 * its trailing bytes handed on.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Command implementation for command UiExecIndicatorV2.
    /// </summary>
    internal class UiExecIndicatorV2Command : IUiExecIndicatorV2Command, IIsSupportedCommand
    {
        /// <summary>
        /// The command counts as supported only when the capability set given to the constructor
        /// contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 13;
        /// <summary>
        /// ServiceId chooses the Piccolo service type of the packet. CmdId and SubcmdId are the
        /// first two payload bytes, written by ToBytes and checked by FromBytes.
        /// </summary>
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 18;
        public static byte SubcmdId { get; } = 12;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public UiExecIndicatorV2Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Contains is evaluated once here, so later changes to the set do not change
            // IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }
        
        /// <inheritdoc/>
        public Task<IUiExecIndicatorV2Response> ExecIndicatorAsync(byte flags, IndicatorIds indicatorId)
        {
            // CreateCommand runs first, so an unsupported command throws before the "Executing"
            // line is logged and before the processor is reached.
            var command = CreateCommand(flags, indicatorId);
            _logger?.Debug($"Executing UiExecIndicatorV2(flags: {flags}, indicatorId: {nameof(IndicatorIds)}.{indicatorId})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This instance wrapper matches the decoder signature the command object takes and
        /// forwards this command's logger into the static decoder.
        /// </summary>
        private IUiExecIndicatorV2Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes the response from Aid as the type <see cref="UiExecIndicatorV2Response"/>
        /// </summary>
        public static IUiExecIndicatorV2Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new UiExecIndicatorV2Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");

            return response;
        }

        /// <summary>
        /// Creates the command object for <see cref="UiExecIndicatorV2Command"/>.
        /// </summary>
        /// <exception cref="PiccoloProtocolCommandException">Thrown if this command is not supported.</exception>
        public IPiccoloCommand<IUiExecIndicatorV2Response> CreateCommand(byte flags, IndicatorIds indicatorId)
        {
            if (!IsSupported)
            {
                // Throwing here stops every path that builds this request, including
                // ExecIndicatorAsync, whenever the capability bit was absent.
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }
            flags.ThrowIfOutOfBounds(nameof(flags), 0, 255);
            _logger?.Debug($"Creating UiExecIndicatorV2(flags: {flags}, indicatorId: {nameof(IndicatorIds)}.{indicatorId})");
            // ResponseDecoder goes into the command object so that reply bytes can be turned into
            // an IUiExecIndicatorV2Response.
            return new ExtendedPacketizationPiccoloCommand<IUiExecIndicatorV2Response>((PiccoloServiceType)ServiceId, ToBytes(flags, indicatorId), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// The payload is six bytes. For flags 5 it is CmdId 18, SubcmdId 12, length 3, the byte 5,
        /// and then two bytes from the indicator id cast to int.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte flags, IndicatorIds indicatorId)
        {
            var args = new List<byte>
            {
                CmdId,
                SubcmdId
            };

            byte argumentLength = 3;
            args.Add(argumentLength);
            args.AddRange(flags.ToBigEndianBytes(1));
            args.AddRange(((int) indicatorId).ToBigEndianBytes(2));
            return args;
        }

        /// <summary>
        /// Unpacks a byte array to the individual value type.
        /// </summary>
        public static (byte, byte, IndicatorIds) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Only the low four bits of the third byte count as the argument length, so a byte of
            // 0x13 gives a length of 3.
            var cBytesInArgument = (byte) (bytes.Array[bytes.Offset+2] & 0x0f);
            // Arguments missing from a short buffer fall back to zero or the default indicator id
            // instead of throwing.
            var flags = bytes.Count >= 4 ? (byte) bytes.Array[bytes.Offset+3] : (byte) 0;
            var indicatorId = bytes.Count >= 6 ? (IndicatorIds) bytes.GetUInt16(4, true) : default(IndicatorIds);
            // Everything after the three header bytes plus the declared length is returned as
            // remainder. With length 3 and 8 bytes, the last 2 bytes remain.
            remainingBytes = bytes.Count > cBytesInArgument + 3 ? bytes.Skip(cBytesInArgument+3) : PiccoloProtocolExtensions.EmptyByteArray;

            return (cBytesInArgument, flags, indicatorId);
        }
    }
}
