/*
 * Creates the tinnitus parameter update service. It offers the service only when live parameter
 * metadata knows the tinnitus sub-band shaping parameter and a tinnitus feature is present. The
 * parameter identifier is built the same way both for the support check and for creation, so the
 * service writes to the parameter that was checked.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Framework;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.Tinnitus
{
    public class TinnitusRamUpdateServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(ITinnitusRamUpdateService);

        private const string RamTinnitusTherappySubBandShaping = "TinnitusTherapySubBandShaping";

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new TinnitusRamUpdateService(GetTinnitusTherapySubBandShapingIdentifier(context));
        }

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return AreRequiredParametersAvailable(context)
                && context.VirtualFittingFeatures.OfType<VirtualFitting.Features.Tinnitus.ITinnitusFeature>().Any();
        }

        private static ParameterIdentifier GetTinnitusTherapySubBandShapingIdentifier(FittingServiceFactoryContext context)
        {
            // Piccolo platforms address the parameter with the extra "LiveControl" qualifier,
            // while every other platform uses the bare parameter name.
            if (!context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return new ParameterIdentifier(RamTinnitusTherappySubBandShaping);
            }

            return new ParameterIdentifier("LiveControl", RamTinnitusTherappySubBandShaping);
        }

        private static bool AreRequiredParametersAvailable(FittingServiceFactoryContext context)
        {
            // A missing metadata provider means the service is not supported, rather than causing
            // an exception.
            return context.LiveParameterMetadataProvider != null
                && context.LiveParameterMetadataProvider.Contains(GetTinnitusTherapySubBandShapingIdentifier(context));
        }
    }
}
