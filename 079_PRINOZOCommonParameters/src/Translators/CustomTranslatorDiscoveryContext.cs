/*
 * Holds what custom translator discovery gets to see: the component container, the available
 * parameter names and the firmware configuration, all kept as given.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.Translators
{
    public class CustomTranslatorDiscoveryContext : ICustomTranslatorDiscoveryContext
    {
        private readonly Action<EventHandler> _subscribeToCommit;

        public CustomTranslatorDiscoveryContext(
            IComponentContainer componentContainer,
            IContainsParameterName availableParameters,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            Action<EventHandler> subscribeToCommit = null)
        {
            ComponentContainer = componentContainer;
            AvailableParameters = availableParameters;
            FirmwareConfigurationVersion = firmwareConfigurationVersion;
            _subscribeToCommit = subscribeToCommit;
        }

        public IComponentContainer ComponentContainer { get; }

        public IContainsParameterName AvailableParameters { get; }

        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        /// <summary>
        /// Without a subscription action, subscribing does nothing and the handler is dropped.
        /// Otherwise the handler goes to that action, which decides when it runs.
        /// </summary>
        public void SubscribeToCommit(EventHandler onCommit) => _subscribeToCommit?.Invoke(onCommit);
    }
}
