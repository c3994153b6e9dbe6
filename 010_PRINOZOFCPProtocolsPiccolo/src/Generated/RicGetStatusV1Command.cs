/*
 * Wraps the RIC get-status request on service 2 (command byte 22, subcommand 2) as a Piccolo
 * command. The constructor decides once whether the device supports it by looking for capability
 * index 2, and CreateCommand refuses to build anything when that index is absent. GetStatusAsync
 * builds the two-byte payload and hands it to the command processor. The processor decodes the
 * reply through ResponseDecoder, which constructs a RicGetStatusV1Response and logs it. FromBytes
 * parses the same two bytes back and checks both identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols;
#pragma warning disable 618

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RicGetStatusV1Command : IRicGetStatusV1Command, IIsSupportedCommand
    {

        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 22;

        public static byte SubcmdId { get; } = 2;

        public const int CapabilityBitIndex = 2;

        /// <summary>
        /// False means this request is sent without the programming lock, unlike the
        /// set-control-flags commands.
        /// </summary>
        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }
        public RicGetStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is computed once here, so the answer stays fixed for the lifetime of this
            // instance.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Asynchronously executes the command/response RicGetStatusV1
        /// </summary>
        public Task<IRicGetStatusV1Response> GetStatusAsync()
        {
            var command = CreateCommand();
            (_logger)?.Debug($"Executing RicGetStatusV1()");
            // CreateCommand runs first, so an unsupported device throws before anything reaches
            // the processor.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter with the decoder shape the command object expects, so decoding logs
        /// through this command's logger.
        /// </summary>
        private IRicGetStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);

        /// <summary>
        /// Decodes a response from the accessory to obtain a IRicGetStatusV1Response.
        /// This is useful when the packet bytes for the response are handled outside of the framework.
        /// </summary>
        public static IRicGetStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var responseForAid = new RicGetStatusV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {responseForAid}");
            return responseForAid;
        }

        /// <summary>
        ///  Create the command for RicGetStatusV1. If the command is not supported, this 
        ///  method will throw an exception.
        /// </summary>
        public IPiccoloCommand<IRicGetStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            (_logger)?.Debug($"Creating RicGetStatusV1()");

            // The service id is cast to the service enum. ResponseDecoder is passed so the
            // processor can turn the reply bytes into a typed response.
            return new ExtendedPacketizationPiccoloCommand<IRicGetStatusV1Response>(
                (PiccoloServiceType)ServiceId, ToBytes(), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// The payload is just command byte 22 followed by subcommand 2, matching CmdId and
        /// SubcmdId. The request carries no arguments.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            return new List<byte>() { 22, 2 };
        }

        /// <summary>
        /// The first two bytes are read directly, so the segment must hold at least two. Anything
        /// past them is returned as remainingBytes.
        /// </summary>
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            if (bytes.Array[bytes.Offset + 1] != 2)
                throw new PiccoloProtocolCommandException($"Unexpected subcmdId value");
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
