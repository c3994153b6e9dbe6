/*
 * Builds the open-file command for the programming service. It checks the file ID and access mode,
 * packs code, length, file ID, type and mode into six bytes, logs them at debug level, and wraps
 * them with no response data expected.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.OpenFileV1 instead.", false)]
    public class OpenFileCommandFactory : IOpenFileCommandFactory
    {
        /// <summary>
        /// Counts the four bytes after it: the two file-ID bytes, the file type and the access
        /// mode.
        /// </summary>
        private const byte CommandLengthInBytes = 4;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public IPiccoloCommand<INullResponse> CreateCommand(int fileId, FileType fileType, FileAccessMode accessMode)
        {
            // The range check keeps the ushort cast below lossless, and NoAccess is refused with
            // ArgumentOutOfRangeException.
            fileId.ThrowIfOutOfBounds("fileId", 0x0000, 0xFFFF);
            if (accessMode == FileAccessMode.NoAccess)
            {
                throw new ArgumentOutOfRangeException("accessMode",
                    $"Unsupported file access mode: '{accessMode}'.");
            }

            var normalizedFileId = (ushort) fileId;

            // For fileId 0x1234 the bytes are 2A 04 12 34, followed by the type and mode values.
            var formattedCommand = new[]
            {
                CommandCode,
                CommandLengthInBytes,
                normalizedFileId.HighByte(),
                normalizedFileId.LowByte(),
                (byte) fileType,
                (byte) accessMode
            };

            _logger.Debug(
                () => { return $"Creating open file command: {formattedCommand.ToHexString(" ")}."; });

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                formattedCommand, true);
        }

        public byte CommandCode { get; } = 0x2A;

        public int CapabilityBitIndex { get; } = 10;
    }
}
