/*
 * A discovery mechanism for virtual fitting services, built by wrapping the result of
 * VirtualFittingServiceDiscoveryMechanism.Reflection; its parameters and defaults match that
 * method and are passed straight through.
 */
using System;
using System.IO;

namespace PRINOZO.VirtualFitting.Services.Framework.Discovery
{
    /// <summary>
    /// A <see cref="VirtualFittingServiceDiscoveryMechanism"/> that finds the service factories by reflection.
    /// </summary>
    public class ReflectionVirtualFittingServiceDiscoveryMechanism : VirtualFittingServiceDiscoveryMechanism
    {
        public ReflectionVirtualFittingServiceDiscoveryMechanism(
            string assemblyDirectory = null,
            string searchPattern = "*.VirtualFitting.*Services*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories,
            Predicate<Type> serviceFactoryDiscoveryFilteringPredicate = null) :
            base(Reflection(assemblyDirectory, searchPattern, searchDepth, serviceFactoryDiscoveryFilteringPredicate))
        {
        }
    }
}
