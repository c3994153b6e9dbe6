using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    /// <summary>
    /// Base type for mechanisms which create commands.
    /// </summary>
    public abstract class CommandDiscoveryMechanism : ComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext>
    {
        /// <summary>
        /// Build a command dependency collection of all discovered factories.
        /// </summary>
        /// <param name="context">Context the factories will be built within.</param>
        /// <param name="logger">Where log entries should go.</param>
        /// <param name="onLoadError">Optional handler for error conditions encountered while loading factories.</param>
        public DependencyResolvingContainer GenerateCommandCollectionFor(IDeviceContext context, ICategorizedLogger logger, System.Action<System.Type, System.Exception>? onLoadError = null)
        {
            // One instance is created per factory that supports this context, in discovery order.
            var commands = new List<object>();
            foreach (var factory in SupportedComponentFactories(context, onLoadError))
            {
                commands.Add(factory.CreateComponent(context));
            }

            return context.FirmwareProtocol.BuildDependentCommandSet(commands.ToArray(), logger, null);
        }
    }
}
