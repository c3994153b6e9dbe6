/*
 * Builds and sends the request that reads the UI control flags, and decodes the reply into a
 * UiGetControlFlagsV1Response. GetControlFlagsAsync calls CreateCommand, which builds a command
 * from ServiceId, the two-byte request from ToBytes, the lock flag and the instance
 * ResponseDecoder, then hands that command to the command processor. The processor later calls
 * ResponseDecoder with the reply bytes. ResponseDecoder forwards to the static
 * DecodeResponseFromAid, so a reply can also be decoded without an instance. FromBytes does the
 * reverse of ToBytes and checks a request's header bytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using static PiccoloProtocolExtensions;

    internal class UiGetControlFlagsV1Command : IUiGetControlFlagsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// IsSupported is true only when the capability set passed to the constructor contains this
        /// index.
        /// </summary>
        public const int CapabilityBitIndex = 3;

        private readonly bool _isProgrammingLockRequired = false;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public UiGetControlFlagsV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is evaluated once here, so later changes to the capabilities set are not
            // seen by this instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IUiGetControlFlagsV1Response> GetControlFlagsAsync()
        {
            var command = this.CreateCommand();
            this._logger?.Debug($"Executing UiGetControlFlagsV1()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        private IUiGetControlFlagsV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
            => DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);

        public static IUiGetControlFlagsV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var decodedResponse = new UiGetControlFlagsV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedResponse}");
            return decodedResponse;
        }

        public IPiccoloCommand<IUiGetControlFlagsV1Response> CreateCommand()
        {
            // The check sits in CreateCommand rather than in GetControlFlagsAsync, so callers that
            // build the command directly also get the exception.
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug($"Creating UiGetControlFlagsV1()");

            return new ExtendedPacketizationPiccoloCommand<IUiGetControlFlagsV1Response>((PiccoloServiceType)ServiceId, ToBytes(), this._isProgrammingLockRequired, this.ResponseDecoder);
        }

        /// <summary>
        /// The request carries no arguments: it is just CmdId followed by SubcmdId.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
            => new List<byte>
            {
                CmdId,
                SubcmdId,
            };
        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }
            // Anything after the two header bytes is returned as the remainder; a request of
            // exactly two bytes leaves EmptyByteArray.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : EmptyByteArray;
        }
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 18;
        public static byte SubcmdId { get; } = 3;
    }
}
