/*
 * Wraps one ready-made component object as a factory that accepts every device context and returns
 * that same instance on each CreateComponent call, so all callers share one object.
 */
using System;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareControl.Command_Discovery
{
    public class ManualDeviceComponentFactory : DeviceComponentFactory
    {
        private readonly object _component;

        public ManualDeviceComponentFactory(object component, Type componentType = null)
        {
            _component = component.ThrowIfNull(nameof(component));
            // ComponentType defaults to the runtime type. Passing another type changes what
            // OverrideCommandDiscoveryMechanism compares when it merges factories.
            ComponentType = componentType ?? _component.GetType();
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return true;
        }

        public override Type ComponentType { get; }

        public override object CreateComponent(IDeviceContext context)
        {
            return _component;
        }
    }
}
