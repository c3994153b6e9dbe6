/*
 * Requests the current programming mode timer values from the device and turns the reply into a
 * SysGetProgrammingModeTimeoutV1aResponse. GetProgrammingModeTimeoutAsync builds the request
 * through CreateCommand, which throws unless capability 67 was present at construction, and hands
 * it to the command processor. The processor calls ResponseDecoder on the reply. That forwards to
 * the static DecodeResponseFromAid, which leaves all parsing and range checks to the response
 * constructor and then logs the result. ToBytes and FromBytes write and check the two-byte request
 * [0x10, 0x09].
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    internal class SysGetProgrammingModeTimeoutV1aCommand : ISysGetProgrammingModeTimeoutV1aCommand, IIsSupportedCommand
    {
        public static byte ServiceId { get; } = 2; // SysPccAidId

        public static byte CmdId { get; } = 0x10; // Get

        public static byte SubcmdId { get; } = 9; // 0x09

        public const int CapabilityBitIndex = 67; // 0x43

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public SysGetProgrammingModeTimeoutV1aCommand(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;
            // Support is fixed here, and CreateCommand throws on every call if bit 67 was absent.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        public Task<ISysGetProgrammingModeTimeoutV1aResponse> GetProgrammingModeTimeoutAsync()
        {
            var command = this.CreateCommand();

            this._logger?.Debug("Executing SysGetProgrammingModeTimeoutV1a()");
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Adapter with the delegate shape the command expects. It passes this instance's logger so
        /// decoded responses are logged.
        /// </summary>
        private ISysGetProgrammingModeTimeoutV1aResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, this._logger);
        }

        /// <summary>
        /// Any exception from the response constructor, such as a too-short reply, propagates out
        /// of here unchanged.
        /// </summary>
        public static ISysGetProgrammingModeTimeoutV1aResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            var result = new SysGetProgrammingModeTimeoutV1aResponse(responseFromAid, out remainingBytes);

            // The log line uses the response's ToString, which lists every field and the consumed
            // bytes in hex.
            logger?.Debug($"Decoded {result}");
            return result;
        }

        public IPiccoloCommand<ISysGetProgrammingModeTimeoutV1aResponse> CreateCommand()
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            this._logger?.Debug("Creating SysGetProgrammingModeTimeoutV1a()");
            // The command calls the decoder only once the reply arrives.
            return new ExtendedPacketizationPiccoloCommand<ISysGetProgrammingModeTimeoutV1aResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                this._isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes()
        {
            // Produces the request [0x10, 0x09].
            return new List<byte> { CmdId, SubcmdId };
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Both header bytes are read before any length is checked, so at least two bytes are
            // required.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only bytes after the two-byte header are passed back.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }
    }
}
