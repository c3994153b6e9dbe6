/*
 * Wraps a single isochronous streaming command, built on first read through ThreadSafe.LazyInit
 * from the command processor, capability set and logger stored by the constructor.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class IsochronousStreamingSubsystem : IIsochronousStreamingSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Forwarded unchanged to the one command below. This class never reads it.
        /// </summary>
        private readonly ISet<int> _deviceCapabilities;
        private readonly ICategorizedLogger _logger;
        private IIssGetStreamCapabilitiesV1Command _getStreamCapabilitiesV1Command;

        public IsochronousStreamingSubsystem(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> deviceCapabilities,
            ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _deviceCapabilities = deviceCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// The only property. Its lambda passes the three stored fields to the command constructor,
        /// and any null given to this class's constructor arrives there.
        /// </summary>
        public IIssGetStreamCapabilitiesV1Command GetStreamCapabilitiesV1
            => ThreadSafe.LazyInit(ref _getStreamCapabilitiesV1Command, () => new IssGetStreamCapabilitiesV1Command(
                _commandProcessor,
                _deviceCapabilities,
                _logger));
    }
}
