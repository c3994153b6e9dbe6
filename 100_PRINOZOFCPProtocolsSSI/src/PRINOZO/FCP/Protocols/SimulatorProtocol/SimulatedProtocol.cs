/*
 * Protocol whose command set is built from in-process simulator components instead of a device
 * connection. The first constructor assembles a fixed list of simulator commands and strategies;
 * the second takes the caller's capability set and component list. CreateCommandSet falls back to
 * NoOp when no capabilities are set, resolves dependencies across the components together with the
 * bound logger, and wraps the component list in a capability-constrained collection.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SimulatorProtocol.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations;

namespace PRINOZO.FCP.Protocols.SimulatorProtocol
{
    public class SimulatedProtocol : Protocol
    {
        private readonly object[] _componentList;

        /// <summary>
        /// Separate from the table inside SimulatorMemoryBankPropertyProvider; this class adds no
        /// entries to it.
        /// </summary>
        public override Dictionary<MemoryIdentifier, MemoryProperties> MemoryBankProperties { get; } = new Dictionary<MemoryIdentifier, MemoryProperties>();

        private readonly ICategorizedLogger _categorizedLogger;

        /// <summary>
        /// Stays null after the first constructor until CreateCommandSet sets it to a set holding
        /// only NoOp.
        /// </summary>
        private HashSet<Capability> _capabilities;

        public SimulatedProtocol(FirmwareConfigurationVersion firmwareConfigurationVersion, Logger logger)
        {
            _componentList = new object[]
            {
                new SimulatorGetCapabilitiesCommand(),
                new SimulatorFirmwareConfigurationCommand(firmwareConfigurationVersion),
                new SimulatorFirmwareVersionCommand(),
                new SimulatorReadDataCommand(),
                new SimulatorReadAndVerifyDataCommand(),
                new SimulatorWriteDataCommand(),
                new SimulatorWriteAndVerifyDataCommand(),
                new SimulatorMemoryBankPropertyProvider(),
                new SupportedWriteStrategiesCollection(new ModifiedRangesWriteStrategy()),
                new SimulatorCopyMemoryCommand(),
                new SimulatorReadStrategy(),
                new SimulatedCalculateChecksumCommand()
            };
            _categorizedLogger = logger.BindCategory(this);
        }

        public SimulatedProtocol(Logger logger, HashSet<Capability> capabilities, object[] components)
        {
            // A null set falls back to NoOp alone.
            _capabilities = capabilities ?? new HashSet<Capability>{Capability.NoOp};
            _componentList = components;
            _categorizedLogger = logger.BindCategory(this);
        }

        public override bool IsProtocolApplicableToApplicationId(int applicationId)
        {
            throw new System.NotImplementedException();
        }

        protected override DependencyResolvingContainer CreateCommandSet()
        {   
            if (_capabilities == null)
            {
                _capabilities = new HashSet<Capability> { Capability.NoOp };
            }

            // Resolution runs over a copy that also holds the logger, so the logger can be
            // supplied to components while _componentList itself stays unchanged.
            var components = _componentList.ToList();
            components.Add(_categorizedLogger);
            DependencyResolver.Resolve(components, null, null, null, _categorizedLogger);
            // The collection gets the original list without the logger, but its objects are the
            // same instances that were just resolved, so fields set during resolution carry over.
            return new CapabilityConstrainedCommandCollection(_capabilities, _categorizedLogger, _componentList);
        }

        protected override void Dispose(bool disposing)
        {           
        }
    }
}
