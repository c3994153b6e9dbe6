/*
 * Requests the multimodal control flags and decodes the reply into an
 * IMmGetControlFlagsV1Response. GetControlFlagsAsync builds the two-byte request through
 * CreateCommand, which throws when the capability is absent, and sends it through the command
 * processor. CreateCommand hands ResponseDecoder to the command as its decoder. ResponseDecoder
 * forwards to the static DecodeResponseFromAid with this instance's logger, and that method
 * constructs the response object, which consumes its bytes and reports any remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using NotNullAttribute = System.Diagnostics.CodeAnalysis.NotNullAttribute;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal  class MmGetControlFlagsV1Command : IMmGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the constructor's capability set contains this index.
        /// </summary>
        public const int CapabilityBitIndex = 3;
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public MmGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<IMmGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            var command = CreateCommand();

            _logger?.Debug($"Executing MmGetControlFlagsV1()");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// This bound method is given to the command in CreateCommand so that decoding logs through
        /// this object's logger.
        /// </summary>
        private IMmGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Because it is static, a reply can be decoded without a command instance. The response
        /// constructor sets remainingBytes to the bytes that follow the reply.
        /// </summary>
        public static IMmGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var decodedResponse = new MmGetControlFlagsV1Response(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {decodedResponse}");

            return decodedResponse;
        }

        public IPiccoloCommand<IMmGetControlFlagsV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            _logger?.Debug($"Creating MmGetControlFlagsV1()");

            // The type argument and ResponseDecoder together give the returned command its
            // IMmGetControlFlagsV1Response result.
            return new ExtendedPacketizationPiccoloCommand<IMmGetControlFlagsV1Response>((PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static byte ServiceId => 2;

        public static byte CmdId => 27;

        public static byte SubcmdId => 3;

        /// <summary>
        /// The request frame is 27 then 3; only the second byte separates it from
        /// MmGetCapabilities, which sends 27 then 1.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>
                   {
                       CmdId,
                       SubcmdId
                   };
        }

        /// <summary>
        /// Only the two identifiers are checked, and reading them assumes at least two bytes.
        /// Exactly two bytes yield the shared empty array as the remainder.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset+1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            remainingBytes = bytes.Count > 2
                ? bytes.Skip(2)
                : PiccoloProtocolExtensions.EmptyByteArray;

        }
    }
}
