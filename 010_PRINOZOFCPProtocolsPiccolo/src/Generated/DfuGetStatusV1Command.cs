/*
 * Builds and runs the Piccolo command that asks for the DFU state and error code, and decodes the
 * reply. The constructor sets IsSupported once, from whether the capabilities set holds
 * CapabilityBitIndex. CreateCommand throws while that is false, so GetStatusAsync fails before
 * anything reaches the processor. When supported, the built command carries the two-byte payload
 * from ToBytes and the instance ResponseDecoder, which hands the reply bytes to
 * DfuGetStatusV1Response for parsing. FromBytes performs the reverse check on a received request
 * payload.
 */
using System;
using System.Collections.Generic;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public class DfuGetStatusV1Command : IDfuGetStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Used as a member to look up in the constructor's capabilities set, not as a bit mask: a
        /// set that contains 2 makes the command supported.
        /// </summary>
        public const Int32 CapabilityBitIndex = 2;

        private readonly Boolean _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }

        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 26;
        public static Byte SubcmdId { get; } = 2;

        public DfuGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated only here, so later changes to the capabilities set do not change
            // IsSupported; a null set throws at this call.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Get the DFU State and DFU Error Code.
        /// </summary>
        /// <returns>A Task containing the response returned by Get Status.</returns>
        public System.Threading.Tasks.Task<IDfuGetStatusV1Response> GetStatusAsync()
        {
            // GetStatusAsync is not an async method, so an unsupported command throws here
            // synchronously rather than returning a faulted task.
            var command = CreateCommand();
        
            _logger?.Debug($"Executing DfuGetStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Bound as the command's decoder so that the instance logger is used; the static
        /// DecodeResponseFromAid lets other callers decode without an instance.
        /// </summary>
        private IDfuGetStatusV1Response ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes) => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        public static IDfuGetStatusV1Response DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // The response constructor does all of the parsing and sets remainingBytes to whatever
            // follows the status record; short data makes it throw ArgumentOutOfRangeException.
            var response = new DfuGetStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {response}");
            return response;
        }

        

        public IPiccoloCommand<IDfuGetStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            _logger?.Debug($"Creating DfuGetStatusV1()");
            return new ExtendedPacketizationPiccoloCommand<IDfuGetStatusV1Response>(
                (PiccoloServiceType) ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary>
        /// Convert this into a byte array for sending
        /// </summary>
        /// <returns>The byte array little representing the packet to be sent over the AID</returns>
        public static IReadOnlyList<Byte> ToBytes()
        {
            // The two bytes equal CmdId (26) and SubcmdId (2); this command has no arguments.
            return new List<Byte>()
            {
                26,	2,
            };
        }

        public static void FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // Reads the underlying array directly, so the segment must hold at least two bytes;
            // with exactly two, the remainder is the shared empty array.
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray; ;
        }
    }
}
