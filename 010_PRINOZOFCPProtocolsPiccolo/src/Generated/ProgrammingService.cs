/*
 * Groups the programming sub-services of a Piccolo connection, building the AFS, device and LPI
 * sub-services eagerly from the shared processor and logger. AFS and LPI each receive only their
 * own capability set, read from the capabilities object at construction. The device sub-service
 * receives the whole capabilities object, the command registry and the maximum payload size. The
 * explicit internal-interface properties return the same instances cast with as, which gives null
 * if an instance lacks the internal interface.
 */
using PRINOZO.Common.Logging;
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class ProgrammingService : IProgrammingService, IInternalProgrammingService
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public ProgrammingService(Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ICacheableCommandRegistry commandRegistry,
            IPiccoloCommandCapabilities commandCapabilities,
            ICategorizedLogger logger,
            int maximumProgrammingServicePayloadSize)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _logger = logger;
            Afs = new AfsSubService(_protocolVersion, _commandProcessor, commandCapabilities.AfsCapabilities, _logger);
            Device = new DeviceSubService(_protocolVersion, _commandProcessor, commandRegistry, commandCapabilities,
                _logger, maximumProgrammingServicePayloadSize);
            // Only LPI and the device sub-service receive the command registry; AFS is built
            // without it.
            Lpi = new LpiSubService(_protocolVersion, _commandProcessor, commandRegistry, commandCapabilities.LpiCapabilities, _logger);
        }

        public IAfsSubService Afs { get; }

        IInternalAfsSubService IInternalProgrammingService.Afs { get { return Afs as IInternalAfsSubService; } }

        public IDeviceSubService Device { get; }

        IInternalDeviceSubService IInternalProgrammingService.Device { get { return Device as IInternalDeviceSubService; } }

        public ILpiSubService Lpi { get; }

        IInternalLpiSubService IInternalProgrammingService.Lpi { get { return Lpi as IInternalLpiSubService; } }
    }
}
