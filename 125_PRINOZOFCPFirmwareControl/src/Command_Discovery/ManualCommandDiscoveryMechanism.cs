/*
 * Supplies command factories from a list given by the caller instead of scanning assemblies. It
 * delegates AvailableComponents and SerializationKnownTypes to a generic
 * ManualComponentDiscoveryMechanism that is built once in the constructor.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class ManualCommandDiscoveryMechanism : CommandDiscoveryMechanism
    {
        private readonly ManualComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext> mechanism;

        public ManualCommandDiscoveryMechanism(IEnumerable<DeviceComponentFactory> availableComponents,
            IEnumerable<Type> serializationKnownTypes = null)
        {
            mechanism =
                new ManualComponentDiscoveryMechanism<DeviceComponentFactory, IDeviceContext>(availableComponents,
                    serializationKnownTypes);
        }

        /// <summary>
        /// onLoadError is passed through unchanged. SupportedComponentFactories is not overridden
        /// here, so the base class implementation applies.
        /// </summary>
        public override IEnumerable<DeviceComponentFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            return mechanism.AvailableComponents(onLoadError);
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return mechanism.SerializationKnownTypes();
        }

    }
}
