/*
 * Creates the one-byte close-file command (code 0x2B) for the programming service, logs it in hex
 * at debug level, and wraps it in a command that expects no response data. The logger field is
 * filled by dependency injection and must be set before CreateCommand runs.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Afs.CloseFileV1 instead.", false)]
    public class CloseFileCommandFactory : ICloseFileCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            var formattedCommand = new[] {CommandCode};

            _logger.Debug(
                () => { return $"Creating close file command: {formattedCommand.ToHexString(" ")}."; });

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                formattedCommand, true);
        }

        public byte CommandCode { get; } = 0x2B;

        public int CapabilityBitIndex { get; } = 11;
    }
}
