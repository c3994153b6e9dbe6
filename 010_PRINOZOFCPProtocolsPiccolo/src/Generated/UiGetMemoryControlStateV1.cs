/*
 * Builds, sends and parses the request that reads the memory-control state over the Piccolo
 * protocol. The constructor decides support once from the capability set.
 * GetMemoryControlStateAsync calls CreateCommand, which refuses when the command is unsupported
 * and otherwise wraps the four-byte payload from ToBytes and the ResponseDecoder delegate into an
 * extended-packetization command for the command processor. When the reply comes back, the
 * delegate builds a UiGetMemoryControlStateV1Response and logs it. FromBytes works the other way,
 * reading such a request payload back by checking its header and returning whatever follows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiGetMemoryControlStateV1Command : IUiGetMemoryControlStateV1Command, IIsSupportedCommand
    {
        //  Command Details
        public static byte ServiceId { get; } = (byte) 2;
        public static byte CmdId { get; } = (byte) 18; // 0x12 Piccolo.Commands.eCmd.
        public static byte SubcmdId { get; } = (byte) 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.MemoryControl;

        /// <summary>
        /// Support depends on this number being in the capability set given to the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        public bool IsSupported { get; }

        //  Dependencies
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        //  Constructor
        public UiGetMemoryControlStateV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // This is checked only once, here, so later changes to the set are not seen, and a
            // null set throws at construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public System.Threading.Tasks.Task<IUiGetMemoryControlStateV1Response> GetMemoryControlStateAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetMemoryControlStateV1()");
            // CreateCommand runs before any task exists, so an unsupported command throws directly
            // from this call instead of returning a faulted task.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// This instance wrapper lets the delegate handed to the command carry this object's logger
        /// into DecodeResponseFromAid.
        /// </summary>
        private IUiGetMemoryControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        /// <summary>
        /// It is static so a reply can be decoded without a command instance, and nothing is logged
        /// when logger is null.
        /// </summary>
        public static IUiGetMemoryControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new UiGetMemoryControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IUiGetMemoryControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating UiGetMemoryControlStateV1()");
            // The request goes out under service type 2 with no programming lock, and its reply is
            // parsed by ResponseDecoder.
            return new ExtendedPacketizationPiccoloCommand<IUiGetMemoryControlStateV1Response>((PiccoloServiceType)ServiceId,
                        ToBytes(), _isProgrammingLockRequired,
                        ResponseDecoder);
        }

        //  Encoding / Decoding
        //  Must be public because the Piccolo specific genie packet encoding uses it on sample firmware commands
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> result = new List<byte> { CmdId, SubcmdId };
            // The object field is the literal 0 written as two big-endian bytes, so the payload is
            // [0x12, 0x09, 0x00, 0x00].
            result.AddRange((0).ToBigEndianBytes(2));
            return result;
        }

        //  When return remainingBytes is empty, on entry bytes is completely consumed otherwise remainingBytes point to the unconsumed bytes in bytes.
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Byte 0 must equal CmdId (18), byte 1 must equal SubcmdId (9), and the 16-bit value
            // at position 2 must equal ObjectId; any mismatch throws
            // PiccoloProtocolCommandException.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (uint)ObjectId) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            // The four header bytes are consumed. For a six-byte input the last two are returned,
            // and an input of exactly four bytes yields the shared empty array.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
