#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// Interface to command <em>EnsGetStatusV1</em>, with local implementation.
    /// </summary>
    internal class EnsGetStatusV1Command : IEnsGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability bit index that indicates that the AID supports the <em>EnsGetStatusV1</em> command.
        /// </summary>
        public const int CapabilityBitIndex = 2;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;

        /// <summary>
        /// Indicates whether the AID supports the <em>EnsGetStatusV1</em> command.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commandProcessor">The piccolo command processor to use.</param>
        /// <param name="capabilities">The AID capabilities.</param>
        /// <param name="logger">Optional logger.</param>
        public EnsGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided only by whether capability index 2 is present in the set.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Executes <em>EnsGetStatusV1</em>.
        /// </summary>
        public Task<bool> GetStatusAsync()
        {
            // Building the command first means an unsupported capability throws before anything is
            // logged or sent.
            IPiccoloCommand<bool> command = CreateCommand();
            _logger?.Debug("Executing EnsGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync<bool>(command);
        }

        private bool ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// De-serializes an <em>AID to GSC/DORMEREX</em> message for <em>EnsGetStatusV1</em>.
        /// </summary>
        /// <param name="responseFromAid">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="responseFromAid"/> not used when de-serializing.
        /// </param>
        /// <param name="logger">Optional logger.</param>
        public static bool DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to EnsGetStatusV1");
            }
            if (responseFromAid.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for EnsGetStatusV1");
            }
            // The first byte is a header length counting the bytes after it, so a response of 02
            // 01 00 carries the flags in byte 1 and occupies three bytes in total.
            byte headLen = responseFromAid.Array![responseFromAid.Offset];
            // A header length that claims more bytes than were received is rejected, rather than
            // reading past the end of the segment.
            if (responseFromAid.Count < (headLen + 1))
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data for EnsGetStatusV1");
            }
            // Only bit 0 of the first header byte is read; with a header length of zero there is
            // no flag byte and the result is false.
            bool ready = responseFromAid.Count >= 2 && (responseFromAid.Array![responseFromAid.Offset + 1] & (1 << 0)) != 0;
            logger?.Debug($"Decoded EnsGetStatusV1Response(ready: {ready})");
            // Everything after the header belongs to the next message; at least one byte (the
            // length itself) is always consumed, even when the header length is zero.
            remainingBytes = responseFromAid.Count > Math.Max(1, headLen + 1) ? responseFromAid.Skip(Math.Max(1, headLen + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return ready;
        }

        /// <summary>
        /// Creates an <see cref="IPiccoloCommand"/>
        /// </summary>
        public IPiccoloCommand<bool> CreateCommand()
        {
            // The capability set is read once at construction, so a device that gains support
            // later still needs a new instance.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug("Creating EnsGetStatusV1()");
            // The decoder is passed as a delegate so the processor can hand back any bytes
            // following this response.
            return new ExtendedPacketizationPiccoloCommand<bool>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Serializes commands for <em>EnsGetStatusV1</em>.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            )
        {
            // The request carries no arguments, only the two identifying bytes.
            return new List<byte>()
            {
                CmdId,
                SubcmdId,
            };
        }

        /// <summary>
        /// De-serializes commands for <em>EnsGetStatusV1</em>.
        /// </summary>
        /// <param name="bytes">The raw bytes to de-serialize.</param>
        /// <param name="remainingBytes">
        /// Any remaining bytes in <paramref name="bytes"/> not used when de-serializing.
        /// </param>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // The caller must supply at least two bytes; a shorter segment throws an index
            // exception instead of a protocol exception.
            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array![bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        /// <summary>
        /// Serializer and de-serializer for command <em>EnsGetStatusV1</em>.
        /// </summary>
        /// <remarks>
        /// Returns any FCS bits that are currently ON.
        /// Subcommand available only when device is enrolled.
        /// Service command - no programming lock required.
        /// </remarks>
        public static byte ServiceId { get; } = (byte)PiccoloServiceType.Programming;
        public static byte CmdId { get; } = 25;
        public static byte SubcmdId { get; } = 2;
    }
}
