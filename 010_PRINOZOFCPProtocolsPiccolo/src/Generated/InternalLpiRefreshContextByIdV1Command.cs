/*
 * Encodes, sends and parses a request that carries a 16-bit context id and a one-bit "all" flag.
 * The constructor decides once, from a capability set, whether the command is supported.
 * RefreshContextByIdAsync calls CreateCommand, which encodes the request with ToBytes, binds
 * ResponseDecoder to it and hands it to the command processor; the returned task yields the reply
 * as decoded by InternalLpiRefreshContextByIdV1Response. FromBytes reverses ToBytes for a request
 * frame.
 */
#pragma warning disable 618
#pragma warning disable 1591

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Linq;
            
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class InternalLpiRefreshContextByIdV1Command : IInternalLpiRefreshContextByIdV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Index looked up in the capability set given to the constructor; if it is absent,
        /// CreateCommand throws for every call on this instance.
        /// </summary>
        public const int CapabilityBitIndex = 20;
        public static byte ServiceId { get; } = (byte)2;
        public static byte CmdId { get; } = 0x54;
        private readonly bool _isProgrammingLockRequired;
        private readonly FCP.Protocols.Piccolo.IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        public InternalLpiRefreshContextByIdV1Command(FCP.Protocols.Piccolo.IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed here; a later change to the capability set is not seen, and a null
            // set throws NullReferenceException.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public System.Threading.Tasks.Task<IInternalLpiRefreshContextByIdV1Response> RefreshContextByIdAsync(
            ushort contextId,
            bool all)
        {
            // CreateCommand runs before anything is logged or queued, and since this method is not
            // async, an unsupported command throws straight to the caller rather than through the
            // returned task.
            var command = CreateCommand(contextId, all);
            _logger?.Debug(FormattableString.Invariant($"Executing LpiRefreshContextByIdV1(contextId: {contextId}, all: {all})"));
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter passed into the command so that decoding logs through this instance's
        /// logger.
        /// </summary>
        private IInternalLpiRefreshContextByIdV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        public static IInternalLpiRefreshContextByIdV1Response DecodeResponseFromAid(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes,
            ICategorizedLogger logger = default)
        {
            // The response constructor parses one byte and sets remainingBytes to whatever follows
            // it.
            var response = new InternalLpiRefreshContextByIdV1Response(responseFromAid, out remainingBytes);
            logger?.Debug(FormattableString.Invariant($"Decoded {response}"));
            return response;
        }

        public FCP.Protocols.Piccolo.Commands.IPiccoloCommand<IInternalLpiRefreshContextByIdV1Response> CreateCommand(
            ushort contextId,
            bool all)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(contextId, nameof(contextId), ushort.MinValue, ushort.MaxValue);

            _logger?.Debug(FormattableString.Invariant($"Creating LpiRefreshContextByIdV1(contextId: {contextId}, all: {all})"));
            return new FCP.Protocols.Piccolo.Commands.Implementations.ExtendedPacketizationPiccoloCommand<IInternalLpiRefreshContextByIdV1Response>(
                    (FCP.Protocols.Piccolo.PiccoloServiceType)ServiceId,
                    ToBytes(contextId, all),
                    _isProgrammingLockRequired,
                    this.ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(ushort contextId, bool all)
        {
            // Layout is four bytes: the command id, contextId high byte then low byte, then a
            // flags byte. Example: contextId 0x0102 with all true gives [CmdId, 0x01, 0x02, 0x01].
            List<byte> retVal = new List<byte> { CmdId };
            retVal.AddRange(contextId.ToBigEndianBytes(2));

            byte b_0 = 0;
            if (all)
            {
                // Only bit 0 of the flags byte is used; the other bits stay zero.
                b_0 |= 1 << 0;
            }

            retVal.Add(b_0);

            return retVal;
        }

        public static (ushort contextId, bool all) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the id byte is checked; the fields are then read at offsets 1 to 3 from the
            // segment start.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            ushort contextId = bytes.GetUInt16(1, true);
            // Bits other than bit 0 are ignored, so 0x03 and 0x01 both decode as all = true.
            bool all = (bytes.Array[bytes.Offset + 3] & (1 << 0)) != 0;

            // An input of exactly four bytes yields the shared empty segment; a longer one yields
            // the tail after byte 4, so a six-byte input leaves two bytes.
            remainingBytes = bytes.Count > 4
                ? bytes.Skip(4)
                : PiccoloProtocolExtensions.EmptyByteArray; // Consumed all of the data

            return (
                contextId,
                all
            );
        }


    } // internal class InternalLpiRefreshContextByIdV1Command
}
