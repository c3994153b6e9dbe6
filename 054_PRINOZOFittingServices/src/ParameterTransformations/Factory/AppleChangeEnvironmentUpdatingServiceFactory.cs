/*
 * Offers AppleChangeEnvironmentUpdatingService only when the firmware platform is not Piccolo and
 * the context's service data has an entry keyed by the service's name. CreateComponent ignores the
 * context and returns a new instance with no arguments.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.ParameterTransformations.Factory
{
    public class AppleChangeEnvironmentUpdatingServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // The platform test runs first, so a Piccolo platform is rejected whatever the service
            // data holds.
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
            {
                return false;
            }

            return context.ServiceDataDictionary.ContainsKey("AppleChangeEnvironmentUpdatingService");
        }

        public override Type ComponentType => typeof(Implementation.AppleChangeEnvironmentUpdatingService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new Implementation.AppleChangeEnvironmentUpdatingService();
        }
    }
}
