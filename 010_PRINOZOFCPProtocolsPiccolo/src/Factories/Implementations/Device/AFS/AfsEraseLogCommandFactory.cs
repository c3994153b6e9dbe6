/*
 * Builds the AFS erase-log request for one file and sends it with the programming lock. The
 * request is a fixed 5-byte frame: command code 51, the file id in two bytes, the file type and a
 * reserved zero. There is no response data to decode.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.AFS;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.AFS
{
    /// <summary>
    /// Factory class for the <c>AFS Erase Log</c> command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.EraseLogV1 instead.")]
    public class AfsEraseLogCommandFactory:
        IAfsEraseLogCommandFactory
    {
        /// <summary>
        /// Filled in by the component framework via NeedsDependency; it is used only for the debug
        /// trace.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<INullResponse> CreateCommand(int fileId, FileType fileType)
        {
            // The id must fit the two bytes written below, so it must be 0 to 65535.
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);

            var fileIdShort = (ushort)fileId;
            // The fifth byte sits where the read-style commands put the partition byte, but here
            // it is always zero.
            var formattedCommand = new[]
            {
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                (byte)0 // Reserved
            };

            _logger.Debug(() => $"Creating erase log command: {formattedCommand.ToHexString(" ")}.");

            // A null-response command carries no decoder, so no reply payload is parsed.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                PiccoloServiceType.Programming,
                formattedCommand,
                isProgrammingLockRequired: true);
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 51;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 19;
    }
}
