/*
 * Exposes the real-time data request command, which is built on the first read of RequestDataV1
 * through ThreadSafe.LazyInit. The real-time capability set is read once in the constructor, so
 * commandCapabilities must be non-null at that point, and the command built later uses that stored
 * set.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal class RealTimeService : IRealTimeService
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        private readonly ISet<int> _capabilities;
        /// <summary>
        /// Stays null until RequestDataV1 is first read.
        /// </summary>
        private IRtsRequestDataV1Command _requestDataV1Command;

        public RealTimeService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor,
            IPiccoloCommandCapabilities commandCapabilities, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _logger = logger;
            _capabilities = commandCapabilities.RealTimeCapabilities;
        }

        public IRtsRequestDataV1Command RequestDataV1
        {
            get
            {
                return ThreadSafe.LazyInit(ref _requestDataV1Command, () =>
                    new RtsRequestDataV1Command(_commandProcessor, _capabilities, _logger));
            }
        }
    }
}
