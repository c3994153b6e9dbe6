/*
 * Registers ProductInitializationService as the IProductInitializationService component, but only
 * for devices whose firmware platform is set and is not PA6.
 */
using PRINOZO.FCP.FirmwareControl.Command_Discovery;
using PRINOZO.CalteVo.FirmwareServices.ProductInitialization.Implementation;
using PRINOZO.Common.Definition.FirmwareStructures;
using System;

namespace PRINOZO.CalteVo.FirmwareServices.ProductInitialization.Factory
{
    public class ProductInitializationServiceFactory : DeviceComponentFactory
    {
        public override Type ComponentType { get { return typeof(IProductInitializationService); } }

        public override object CreateComponent(IDeviceContext context)
        {
            return new ProductInitializationService();
        }

        public override bool IsComponentSupportedFor(IDeviceContext context)
        {
            if (context == null)
            {
                // A null context throws ArgumentException instead of being reported as
                // unsupported.
                throw new ArgumentException("Factory context cannot be null.", nameof(context));
            }
            // Every other firmware platform value is accepted.
            return context.FirmwarePlatform != FirmwarePlatform.None && context.FirmwarePlatform != FirmwarePlatform.PA6;
        }
    }
}
