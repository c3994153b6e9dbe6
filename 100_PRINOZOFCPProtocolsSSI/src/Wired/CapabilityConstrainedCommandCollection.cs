/*
 * Builds a dependency-resolving container from only those command objects the device's capability
 * set supports. Any object that does not implement ICapabilityDependentCommand is always kept.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    public class CapabilityConstrainedCommandCollection : DependencyResolvingContainer
    {
        /// <summary>
        /// Filtering happens once, here. Adding to or removing from the capability set afterwards
        /// does not change which commands the container holds.
        /// </summary>
        public CapabilityConstrainedCommandCollection(HashSet<Capability> capabilities, ICategorizedLogger logger, params object[] commands)
            : base(commands.Where(cmd => IsSupported(cmd, capabilities)).ToArray(), logger: logger)
        {
        }

        private static bool IsSupported(object command, HashSet<Capability> capabilities)
        {
            var capabilityDependentCommand = command as ICapabilityDependentCommand;
            return capabilityDependentCommand == null || capabilityDependentCommand.IsCommandAvailableForCapabilities(capabilities);
        }
    }
}
