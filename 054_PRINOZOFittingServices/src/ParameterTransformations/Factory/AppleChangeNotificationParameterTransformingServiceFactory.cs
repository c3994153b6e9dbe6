using System;
using PRINOZO.Fitting.Services.Framework;


namespace PRINOZO.Fitting.Services.ParameterTransformations.Factory
{
    public class AppleChangeNotificationParameterTransformingServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(Implementation.AppleChangeNotificationParameterTransformingService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {

            return new Implementation.AppleChangeNotificationParameterTransformingService();
        }
    }
}
