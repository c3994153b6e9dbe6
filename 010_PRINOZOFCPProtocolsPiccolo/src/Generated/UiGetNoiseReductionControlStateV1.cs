/*
 * Builds, sends and parses the request that reads the noise-reduction control state over the
 * Piccolo protocol. The constructor sets IsSupported from the capability set.
 * GetNoiseReductionControlStateAsync uses CreateCommand, which rejects unsupported use and
 * otherwise bundles the ToBytes payload with ResponseDecoder. The result is passed to the command
 * processor, whose reply bytes become a logged UiGetNoiseReductionControlStateV1Response.
 * FromBytes reverses ToBytes for a request payload, validating its header and returning the bytes
 * after it.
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
    internal class UiGetNoiseReductionControlStateV1Command : IUiGetNoiseReductionControlStateV1Command, IIsSupportedCommand
    {
        //  Command Details
        public static byte ServiceId { get; } = (byte) 2;
        public static byte CmdId { get; } = (byte) 18; // 0x12 Piccolo.Commands.eCmd.
        public static byte SubcmdId { get; } = (byte) 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.NoiseReductionControl;

        /// <summary>
        /// IsSupported is true only when this number is among the capabilities passed in.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        public bool IsSupported { get; }

        //  Dependencies
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        //  Constructor
        public UiGetNoiseReductionControlStateV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // The support decision is made once here; a null capability set throws at
            // construction.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public System.Threading.Tasks.Task<IUiGetNoiseReductionControlStateV1Response> GetNoiseReductionControlStateAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetNoiseReductionControlStateV1()");
            // Any "not supported" exception comes from the synchronous CreateCommand call, before
            // a task is returned.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// This exists so the delegate given to the command can pass along this instance's logger.
        /// </summary>
        private IUiGetNoiseReductionControlStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        /// <summary>
        /// It can be called statically to decode reply bytes; a null logger skips the debug output.
        /// </summary>
        public static IUiGetNoiseReductionControlStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new UiGetNoiseReductionControlStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IUiGetNoiseReductionControlStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating UiGetNoiseReductionControlStateV1()");
            // The command uses service type 2 and no programming lock, and ResponseDecoder turns
            // the reply into the response object.
            return new ExtendedPacketizationPiccoloCommand<IUiGetNoiseReductionControlStateV1Response>((PiccoloServiceType)ServiceId,
                        ToBytes(), _isProgrammingLockRequired,
                        ResponseDecoder);
        }

        //  Encoding / Decoding
        //  Must be public because the Piccolo specific genie packet encoding uses it on sample firmware commands
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> result = new List<byte> { CmdId, SubcmdId };
            // The object field is 17 written as two big-endian bytes, so the payload is [0x12,
            // 0x09, 0x00, 0x11].
            result.AddRange((17).ToBigEndianBytes(2));
            return result;
        }

        //  When return remainingBytes is empty, on entry bytes is completely consumed otherwise remainingBytes point to the unconsumed bytes in bytes.
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Byte 0 must be 18, byte 1 must be 9 and the 16-bit value at position 2 must equal
            // ObjectId, or PiccoloProtocolCommandException is thrown.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (uint)ObjectId) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            // The four-byte header is consumed. Longer input returns the tail, and four bytes
            // exactly return the shared empty array.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
