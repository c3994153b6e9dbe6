namespace PRINOZO.Fitting.Services.Framework.Discovery
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Common.ComponentFramework;

    /// <summary>
    /// A <see cref="FittingServiceDiscoveryMechanism"/> that uses Reflection to discover the available
    /// <see cref="FittingServiceFactory"/> objects in the assemblies of a directory.
    /// </summary>
    public class ReflectionFittingServiceDiscoveryMechanism : FittingServiceDiscoveryMechanism
    {
        private readonly ReflectionComponentDiscoveryMechanism<FittingServiceFactory, FittingServiceFactoryContext> _mechanism;

        /// <param name="assemblyDirectory">The directory to search in; null implies the current process' directory.</param>
        /// <param name="searchPattern">The search pattern of the fitting services assemblies.</param>
        /// <param name="searchDepth">The search depth.</param>
        public ReflectionFittingServiceDiscoveryMechanism(
            string assemblyDirectory = null,
            string searchPattern = "*.Fitting.Services*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories)
        {
            _mechanism = new ReflectionComponentDiscoveryMechanism<FittingServiceFactory, FittingServiceFactoryContext>(
                false, assemblyDirectory, searchPattern, searchDepth);
        }

        /// <inheritdoc/>
        public override IEnumerable<FittingServiceFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            return _mechanism.AvailableComponents(onLoadError);
        }

        /// <inheritdoc/>
        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _mechanism.SerializationKnownTypes();
        }
    }
}
