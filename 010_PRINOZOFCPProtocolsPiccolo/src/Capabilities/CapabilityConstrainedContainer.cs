/*
 * Keeps a fixed, non-empty set of commands and filters it down to those the connected device
 * reports as supported. Each call asks the shared availability provider for the codes of this
 * container's capability type. It keeps the commands whose CapabilityBitIndex is in that set and
 * logs their type names at debug level. The constructor does not set the provider, so it must be
 * supplied before GetSupportedComponents is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Capabilities
{
    /// <inheritdoc />
    public class CapabilityConstrainedContainer : ICapabilityConstrainedContainer
    {
        #region Dependencies

        private readonly ICategorizedLogger _logger;

        #endregion Dependencies

        #region Constructor Dependencies

        private readonly CapabilityType _capabilityType;

        [FulfillsDependencies]
        [SubMembersNeedDependencies]
        private readonly IReadOnlyCollection<IHasCapabilityBit> _commands;

        #endregion Constructor Dependencies

        #region Shared Dependencies

        [NeedsDependency]
        private readonly ICommandAvailabilityProvider _commandAvailabilityProvider;

        #endregion Shared Dependencies

        /// <summary>Initializes a new instance of the <see cref="CapabilityConstrainedContainer" /> class.</summary>
        /// <param name="commands">The commands.</param>
        /// <param name="capabilityType">Type of the capability.</param>
        /// <param name="logger">The logger.</param>
        public CapabilityConstrainedContainer(IReadOnlyCollection<IHasCapabilityBit> commands, CapabilityType capabilityType, ICategorizedLogger logger)
        {
            commands.ThrowIfNullOrEmpty(nameof(commands));
            _commands = commands;
            _capabilityType = capabilityType;
            // capabilityType is not checked here. A value the provider cannot map only fails, with
            // ArgumentOutOfRangeException, when GetSupportedComponents runs.
            _logger = logger.ThrowIfNull(nameof(logger));
        }

        /// <inheritdoc />
        public IReadOnlyList<IHasCapabilityBit> GetSupportedComponents()
        {
            ISet<int> capabilityCodes = _commandAvailabilityProvider.GetSupportedCapabilityCodes(_capabilityType);

            // Example: codes {0, 3} and commands with bit indices 0, 1 and 3 give the first and
            // third command, in collection order. ToList runs the filter once, so the log and the
            // returned list share one snapshot.
            IReadOnlyList<IHasCapabilityBit> supported = _commands.Where(x =>
                capabilityCodes.Contains(x.CapabilityBitIndex)).ToList();

            _logger.Debug(() => FormattableString.Invariant($"The following {_capabilityType} commands are supported by the device: {string.Join(", ", supported.Select(x => x.GetType().Name))}."));

            return supported;
        }
    }
}
