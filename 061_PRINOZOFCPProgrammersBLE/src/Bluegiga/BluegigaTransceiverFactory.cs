/*
 * Creates Bluegiga programmer connections and reports attached transceivers by asking a virtual
 * COM port factory for the names of present Bluegiga ports. The same port factory, logger and
 * optional port configuration are handed to every connection it creates. The parameterless
 * constructor binds a logger category and falls back to the Windows port factory, while tests or
 * callers can inject both the port factory and the configuration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.ComPort;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
    public class BluegigaTransceiverFactory : BleTransceiverFactory
    {
        private readonly IBluegigaVirtualComPortFactory _comPortFactory;
        private readonly IComPortConfiguration _comPortConfiguration;
        private readonly ICategorizedLogger _logger;

        protected override ProgrammerType ProgrammerType => ProgrammerType.Bluegiga;

        public BluegigaTransceiverFactory() : this(Logger.Common().BindCategory(nameof(BluegigaTransceiverFactory))) { }

        public BluegigaTransceiverFactory(ICategorizedLogger logger, IBluegigaVirtualComPortFactory comPortFactoryOverride = null, IComPortConfiguration portConfigurationOverride = null)
        {
            // A null logger throws here, before any default port factory is built with it.
            _logger = logger.ThrowIfNull(nameof(logger));

            _comPortFactory =
                comPortFactoryOverride ??
                new WindowsBluegigaVirtualComPortFactory(_logger);

            // No default is substituted, so the configuration may stay null and is then passed to
            // each connection as null.
            _comPortConfiguration = portConfigurationOverride;
        }

        /// <summary>
        /// No port is opened here; the connection is built synchronously and returned as an already
        /// completed task.
        /// </summary>
        public override Task<IBleProgrammerConnection> CreateAsync(BleTransceiverInfo info)
        {
            return Task
                .FromResult<IBleProgrammerConnection>(
                    new BluegigaProgrammerConnection(
                        info,
                        _comPortFactory,
                        _logger,
                        _comPortConfiguration)
                );
        }

        /// <summary>
        /// Each present port name becomes one BleTransceiverInfo, so no present ports gives an
        /// empty collection.
        /// </summary>
        public override Task<IReadOnlyCollection<BleTransceiverInfo>> GetConnectedTransceiversAsync(
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult(
                _comPortFactory
                    .GetPresentBluegigaVirtualComPortNames()
                    .Select(i => new BleTransceiverInfo(i))
                    .AsReadOnlyCollection());
        }
    }
}
