/*
 * Builds the firmware version provider for a device on top of the context's firmware protocol. The
 * component is offered only when the device exposes an AlgorithmVersion parameter.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider.Implementation;

namespace PRINOZO.FCP.FirmwareServices.FirmwareVersionProvider.Factory
{
    public class FirmwareVersionProviderFactory : DeviceComponentFactory
    {
        public override object CreateComponent(IDeviceContext context)
        {
            return new Implementation.FirmwareVersionProvider(context.FirmwareProtocol);
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            return IsFeatureSupported(context);
        }

        public override Type ComponentType => typeof(IFirmwareVersionProvider);

        /// <summary>
        /// Static, so the same support check can be called without a factory instance. It looks for
        /// the AlgorithmVersion identifier among the context's available parameters.
        /// </summary>
        public static bool IsFeatureSupported(IDeviceContext context)
        {
            return context.AvailableParameters.Contains(new ParameterIdentifier("AlgorithmVersion"));
        }
    }
}
