/*
 * Combines two discovery mechanisms so that factories from the preferred one replace core
 * factories that produce the same ComponentType. Both listing methods query both sources with the
 * same onLoadError and then append only the core factories whose type is absent from the preferred
 * list. Serialization known types are simply concatenated, with duplicates kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class OverrideCommandDiscoveryMechanism: CommandDiscoveryMechanism
    {
        private readonly CommandDiscoveryMechanism _preferredCommands;
        private readonly CommandDiscoveryMechanism _otherCommands;
        public OverrideCommandDiscoveryMechanism(
            CommandDiscoveryMechanism preferred,
            CommandDiscoveryMechanism core)
        {
            _preferredCommands = preferred;
            _otherCommands = core;
        }

        public override IEnumerable<DeviceComponentFactory> SupportedComponentFactories(IDeviceContext contextDefinition, Action<Type, Exception> onLoadError = null)
        {
            IEnumerable<DeviceComponentFactory> best = _preferredCommands.SupportedComponentFactories(contextDefinition, onLoadError);
            IEnumerable<DeviceComponentFactory> orig = _otherCommands.SupportedComponentFactories(contextDefinition, onLoadError);
            // Example: preferred yields types A and B and core yields B and C, so the result is A
            // and B from preferred, then C. Duplicates within the preferred list are kept. Because
            // best is lazy, it is enumerated again for each core factory checked.
            return best.Concat(orig.Where(cmd => !best.Any(cmd2 => cmd2.ComponentType == cmd.ComponentType)));
        }

        public override IEnumerable<DeviceComponentFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            IEnumerable<DeviceComponentFactory> best = _preferredCommands.AvailableComponents(onLoadError);
            IEnumerable<DeviceComponentFactory> orig = _otherCommands.AvailableComponents(onLoadError);
            return best.Concat(orig.Where(cmd => !best.Any(cmd2 => cmd2.ComponentType == cmd.ComponentType)));
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _preferredCommands.SerializationKnownTypes().Concat(_otherCommands.SerializationKnownTypes());
        }

    }
}
