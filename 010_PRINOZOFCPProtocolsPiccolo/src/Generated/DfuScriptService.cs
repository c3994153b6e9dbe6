/*
 * Wraps one ScriptSubService, created in the constructor from the same protocol version, processor
 * and logger, and exposes it through both the public and the internal service interface.
 */
using System;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class DfuScriptService : IDfuScriptService, IInternalDfuScriptService
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public DfuScriptService(Version protocolVersion, IPiccoloCommandProcessor commandProcessor, ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _logger = logger;
            Script = new ScriptSubService(_protocolVersion, _commandProcessor,_logger);
        }

        public IScriptSubService Script { get; }

        /// <summary>
        /// The as cast yields null instead of throwing if Script does not implement the internal
        /// interface.
        /// </summary>
        IInternalScriptSubService IInternalDfuScriptService.Script => Script as IInternalScriptSubService;
    }
}
