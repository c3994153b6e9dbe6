/*
 * Exposes seven event-notification commands as properties, each built from the command processor,
 * capability set and logger that the constructor stores. Each getter passes its own backing field
 * by reference to ThreadSafe.LazyInit, together with a lambda that constructs the concrete
 * command. Construction is therefore deferred to that lambda rather than done in the constructor.
 * Callers construct the subsystem and then read properties in any order, since no property depends
 * on another.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class EventNotificationSubsystem : IEventNotificationSubsystem
    {
        private readonly Version _protocolVersion;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Integer capability codes; the same set reference is handed to every command built below,
        /// so this class gives no command a set of its own.
        /// </summary>
        private readonly ISet<int> _eventNotificationCapabilities;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// The backing fields are not readonly because each is passed by ref to
        /// ThreadSafe.LazyInit; the constructor leaves all of them null.
        /// </summary>
        private IEnsGetCapabilitiesV1Command _getCapabilitiesV1Command;
        private IEnsGetEventCapabilitiesV1Command _getEventCapabilitiesV1Command;
        private IEnsGetStatusV1Command _getStatusV1Command;
        private IEnsGetSubscriptionsV1Command _getSubscriptionsV1Command;
        private IEnsNoOpV1Command _noOpV1Command;
        private IEnsSetWakeupPeriodV1Command _setWakeupPeriodV1Command;
        private IEnsSubscribeV1Command _subscribeV1Command;

        /// <summary>
        /// Stores the four arguments without checking them. A null processor, set or logger is not
        /// rejected here and only reaches a command constructor when a property is first read.
        /// </summary>
        public EventNotificationSubsystem(
            Version protocolVersion,
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> eventNotificationCapabilities,
            ICategorizedLogger logger)
        {
            _protocolVersion = protocolVersion;
            _commandProcessor = commandProcessor;
            _eventNotificationCapabilities = eventNotificationCapabilities;
            _logger = logger;
        }

        /// <summary>
        /// The lambda captures this instance and reads the fields when it runs, so the command
        /// receives whatever the constructor stored.
        /// </summary>
        public IEnsGetCapabilitiesV1Command GetCapabilitiesV1
            => ThreadSafe.LazyInit(ref _getCapabilitiesV1Command, () => new EnsGetCapabilitiesV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        public IEnsGetEventCapabilitiesV1Command GetEventCapabilitiesV1
            => ThreadSafe.LazyInit(ref _getEventCapabilitiesV1Command, () => new EnsGetEventCapabilitiesV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        public IEnsGetStatusV1Command GetStatusV1
            => ThreadSafe.LazyInit(ref _getStatusV1Command, () => new EnsGetStatusV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        public IEnsGetSubscriptionsV1Command GetSubscriptionsV1
            => ThreadSafe.LazyInit(ref _getSubscriptionsV1Command, () => new EnsGetSubscriptionsV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        public IEnsNoOpV1Command NoOpV1
            => ThreadSafe.LazyInit(ref _noOpV1Command, () => new EnsNoOpV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        public IEnsSetWakeupPeriodV1Command SetWakeupPeriodV1
            => ThreadSafe.LazyInit(ref _setWakeupPeriodV1Command, () => new EnsSetWakeupPeriodV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));

        /// <summary>
        /// SubscribeV1 has its own field like the others, so reading it never constructs or touches
        /// any other command.
        /// </summary>
        public IEnsSubscribeV1Command SubscribeV1
            => ThreadSafe.LazyInit(ref _subscribeV1Command, () => new EnsSubscribeV1Command(
                _commandProcessor,
                _eventNotificationCapabilities,
                _logger));
    }
}
