/*
 * Offers AppleChangeNotificationParameterTransformingService under the same rule as the
 * environment-updating factory, keyed by this service's own name. The firmware platform must not
 * be Piccolo, and the service data must contain that key. CreateComponent ignores the context.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Framework;


namespace PRINOZO.Fitting.Services.ParameterTransformations.Factory
{
    public class AppleChangeNotificationParameterTransformingServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(Implementation.AppleChangeNotificationParameterTransformingService);

        // Written after AppleChangeEnvironmentUpdatingServiceFactory: the support check is in no file.
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // && short-circuits, so the dictionary is only consulted for non-Piccolo platforms.
            return !context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                   && context.ServiceDataDictionary.ContainsKey("AppleChangeNotificationParameterTransformingService");
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {

            return new Implementation.AppleChangeNotificationParameterTransformingService();
        }
    }
}
