/*
 * Builds, sends and parses the request that reads the microphone-volume state over the Piccolo
 * protocol. Support is fixed at construction from the capability set.
 * GetMicrophoneVolumeStateAsync gets a command from CreateCommand, which throws when the command
 * is unsupported and otherwise pairs the ToBytes payload with the ResponseDecoder delegate. It
 * then hands that command to the command processor, and the reply becomes a logged
 * UiGetMicrophoneVolumeStateV1Response. FromBytes parses a request payload by checking its four
 * header bytes and returning the rest.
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
    internal class UiGetMicrophoneVolumeStateV1Command : IUiGetMicrophoneVolumeStateV1Command, IIsSupportedCommand
    {
        //  Command Details
        public static byte ServiceId { get; } = (byte) 2;
        public static byte CmdId { get; } = (byte) 18; // 0x12 Piccolo.Commands.eCmd.
        public static byte SubcmdId { get; } = (byte) 9;
        public static UiControlObjectIds ObjectId { get; } = UiControlObjectIds.MicrophoneVolume;

        /// <summary>
        /// The command is usable only when this number is in the constructor's capability set.
        /// </summary>
        public const int CapabilityBitIndex = 9;
        public bool IsSupported { get; }

        //  Dependencies
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        
        //  Constructor
        public UiGetMicrophoneVolumeStateV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once, so IsSupported does not follow later edits to the set; a null set
            // throws here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public System.Threading.Tasks.Task<IUiGetMicrophoneVolumeStateV1Response> GetMicrophoneVolumeStateAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing UiGetMicrophoneVolumeStateV1()");
            // Because CreateCommand is called synchronously first, an unsupported command raises
            // its exception from this call and not from the returned task.
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// This binds the instance logger, because the static decoder cannot reach it.
        /// </summary>
        private IUiGetMicrophoneVolumeStateV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }
        /// <summary>
        /// Static decoding entry point that needs no command instance; passing no logger suppresses
        /// the debug line.
        /// </summary>
        public static IUiGetMicrophoneVolumeStateV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var response = new UiGetMicrophoneVolumeStateV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        public IPiccoloCommand<IUiGetMicrophoneVolumeStateV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            _logger?.Debug($"Creating UiGetMicrophoneVolumeStateV1()");
            // The command is sent as service type 2, with no programming lock and with
            // ResponseDecoder as its reply parser.
            return new ExtendedPacketizationPiccoloCommand<IUiGetMicrophoneVolumeStateV1Response>((PiccoloServiceType)ServiceId,
                        ToBytes(), _isProgrammingLockRequired,
                        ResponseDecoder);
        }

        //  Encoding / Decoding
        //  Must be public because the Piccolo specific genie packet encoding uses it on sample firmware commands
        public static IReadOnlyList<byte> ToBytes()
        {
            List<byte> result = new List<byte> { CmdId, SubcmdId };
            // The object field is 1 as two big-endian bytes, so the payload is [0x12, 0x09, 0x00,
            // 0x01].
            result.AddRange((1).ToBigEndianBytes(2));
            return result;
        }

        //  When return remainingBytes is empty, on entry bytes is completely consumed otherwise remainingBytes point to the unconsumed bytes in bytes.
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Checks in order that byte 0 is 18, byte 1 is 9 and the 16-bit value at position 2
            // equals ObjectId, throwing PiccoloProtocolCommandException at the first mismatch.
            if (bytes.Array[bytes.Offset] != CmdId) throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != SubcmdId) throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            if (bytes.GetUInt16(2) != (uint)ObjectId) throw new PiccoloProtocolCommandException("Unexpected objectId value");
            // Everything after the four header bytes is handed back, and exactly four bytes give
            // the shared empty array.
            remainingBytes = bytes.Count > 4 ? bytes.Skip(4) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
