/*
 * Registers the factory that supplies IDeviceFirmwareUpdateFactoryService, returning the
 * dual-image implementation with a logger bound to a fixed category. The component is offered only
 * for the Piccolo firmware platform, outside simulation, and when a Piccolo protocol is present.
 */
using System;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Implementation;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.DeviceFirmwareUpdate.Factory
{
    public class DeviceFirmwareUpdateFactoryServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(IDeviceFirmwareUpdateFactoryService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new DualImageDeviceFirmwareUpdateFactoryService(context.Logger.BindCategory(nameof(DualImageDeviceFirmwareUpdateService)), null);
        }

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // All three conditions must hold. If any one fails, CreateComponent should not be used
            // for this context.
            return context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                && !context.IsSimulated
                && context.PiccoloProtocol != null;
        }
    }
}
