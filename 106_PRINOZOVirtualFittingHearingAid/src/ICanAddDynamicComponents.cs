using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.HearingAid
{
    /// <summary>
    /// A container that takes features and services after it has been created.
    /// </summary>
    public interface ICanAddDynamicComponents
    {
        void AddComponents(IEnumerable<FeatureFactory> featureFactories, IEnumerable<VirtualFittingServiceFactory> serviceFactories);

        void AddComponentsIfNotPresent(IEnumerable<FeatureFactory> featureFactories, IEnumerable<VirtualFittingServiceFactory> serviceFactories);
    }
}
