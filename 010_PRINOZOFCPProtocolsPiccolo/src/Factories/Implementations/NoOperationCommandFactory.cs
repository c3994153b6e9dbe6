/*
 * Creates the programming-service no-operation command: one byte, logged in hex at debug level and
 * wrapped with no response data, passing false where the file commands pass true.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations
{
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.NoOpV1 instead.", false)]
    public class NoOperationCommandFactory : INoOperationCommandFactory
    {
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Neither property has an initializer or a constructor assignment, so both stay 0 and the
        /// command byte sent is 0x00.
        /// </summary>
        public byte CommandCode { get; }

        public int CapabilityBitIndex { get; }

        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            var formattedCommand = new[] {CommandCode};

            _logger.Debug(
                () => { return $"Creating no operation command: {formattedCommand.ToHexString(" ")}."; });

            return new ExtendedPacketizationPiccoloCommandWithNullResponse(PiccoloServiceType.Programming,
                formattedCommand, false);
        }
    }
}
