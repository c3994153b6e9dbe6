/*
 * Builds the AFS get-attributes request for a file on the active or inactive partition. It returns
 * a command whose reply is parsed into DeviceFileAttributes. The frame is five bytes: code 37, the
 * file id's high and low bytes, the file type, and the partition byte from AfsReadCommandFactory.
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
    /// Factory class for the <c>AFS Get Attributes</c> command.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.GetAttributesV1 instead.")]
    public class AfsGetAttributesCommandFactory:
        IAfsGetAttributesCommandFactory
    {
        /// <summary>
        /// Injected by the component framework; it is used only for the debug trace.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <inheritdoc />
        public IPiccoloCommand<DeviceFileAttributes> CreateCommand(int fileId, FileType fileType, bool readActivePartition)
        {
            // Guards the cast to ushort below, which would otherwise wrap silently for ids outside
            // 0 to 65535.
            fileId.ThrowIfOutOfBounds(nameof(fileId), 0, 65535);

            var fileIdShort = (ushort)fileId;
            // The partition byte is 0 for the active partition and 4 otherwise, the same values
            // used by the read, check and write factories.
            var formattedCommand = new[]
            {
                CommandCode,
                fileIdShort.HighByte(),
                fileIdShort.LowByte(),
                (byte)fileType,
                AfsReadCommandFactory.GetPartitionByte(readActivePartition)
            };

            _logger.Debug(() => $"Creating get attributes command: {formattedCommand.ToHexString(" ")}.");

            // Decoding is delegated to ReadFileAttributesCommandFactory.DecodeResponse, so any
            // change to that parser also changes what this command returns.
            return new ExtendedPacketizationPiccoloCommand<DeviceFileAttributes>(
                AfsCommandFactory.AfsServiceType,
                formattedCommand,
                isProgrammingLockRequired: true,
                ReadFileAttributesCommandFactory.DecodeResponse);
        }

        /// <inheritdoc />
        public byte CommandCode { get; } = 37;

        /// <inheritdoc />
        public int CapabilityBitIndex { get; } = 5;
    }
}
