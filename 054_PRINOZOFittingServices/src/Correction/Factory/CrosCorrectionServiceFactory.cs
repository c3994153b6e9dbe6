/*
 * Offers CrosCorrectionService under the ILiveCorrectionService type: IsComponentSupportedFor
 * decides from the context whether this factory applies, and CreateComponent builds the service
 * from that context's CROS device type and logger.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Correction.Implementation;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.Fitting.Services.Correction.Factory
{
    public class CrosCorrectionServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // All three must hold: a platform that is not Piccolo, a CROS device type that is part
            // of a CROS system, and a device that is not simulated.
            return !context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() &&
                   context.HearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem() &&
                   !context.IsSimulated;
        }

        public override Type ComponentType { get; } = typeof(ILiveCorrectionService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new CrosCorrectionService(
                context.HearingAidConfiguration.CrosDeviceType,
                context.Logger);
        }
    }
}
