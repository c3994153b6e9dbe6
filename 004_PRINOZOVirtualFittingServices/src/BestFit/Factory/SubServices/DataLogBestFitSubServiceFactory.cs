using System.Linq;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the DataLog Best Fit sub-service
    /// </summary>
    public class DataLogBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="DataLogBestFitSubService"/> class
        /// </summary>
        /// <param name="context">A VirtualFittingServiceFactoryContext used as part of creating a ComponentType</param>
        /// <returns>Created <see cref="DataLogBestFitSubService"/> as an <see cref="object"/></returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // FirstOrDefault gives null when no data log feature is present, so a null feature
            // would be passed to the constructor. The support check below only returns true if
            // such a feature exists.
            return new DataLogBestFitSubService( 
                (IDataLogFeature)context.Features.FirstOrDefault( feature => feature is IDataLogFeature),
                context.FirmwareConfigurationVersion);
        }

        /// <summary>
        /// Allows the inheriting class to do things like check which services are supported by the
        /// specified configuration.  Exactly one factory per type (as defined by the ComponentType)
        /// should return true for a component type given a context or the factory container will not
        /// know which implementation to use and will probably encounter an error.
        /// </summary>
        /// <param name="context">The VirtualFittingServiceFactoryContext</param>
        /// <returns>If this factory provides the Component (defined by ComponentType) is supported
        /// for the supplied configuration context</returns>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Requires a data log feature in the list, in addition to Meco support.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IDataLogFeature);
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IBestFitSubService);
    }
}
