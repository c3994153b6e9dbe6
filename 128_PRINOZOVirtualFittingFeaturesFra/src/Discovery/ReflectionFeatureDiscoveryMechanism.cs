using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace PRINOZO.VirtualFitting.Features.Framework.Discovery
{
    /// <summary>
    /// A <see cref="FeatureDiscoveryMechanism"/> that uses Reflection to discover available <see cref="IFeature"/>
    /// and <see cref="FeatureFactory"/> objects in a variety of ways.
    /// </summary>
    public class ReflectionFeatureDiscoveryMechanism : FeatureDiscoveryMechanism
    {
        /// <summary>
        /// Instantiates a new <see cref="ReflectionFeatureDiscoveryMechanism"/> that can create or query available components.
        /// </summary>
        /// <param name="assemblyDirectory">The directory to look for Feature DLLs. If null, checks the current executing directory.</param>
        /// <param name="searchPattern">The search pattern to use when loading Features. Defaults to "*VirtualFitting.Features*.dll".</param>
        /// <param name="searchDepth">The search depth.</param>
        /// <param name="featureFactoryDiscoveryFilteringPredicate">The Predicate which is used to further filter the
        /// types from the assemblies returned from discovery. This can be used to avoid testing and/or loading
        /// types that are known to be invalid. This Predicate receives a read-only parameter of Type and should return
        /// true if the type should be tested.</param>
        [SuppressMessage("ReSharper", "OptionalParameterHierarchyMismatch")]
        public ReflectionFeatureDiscoveryMechanism(
            string? assemblyDirectory = null,
            string searchPattern = "*VirtualFitting.Features*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories,
            Predicate<Type>? featureFactoryDiscoveryFilteringPredicate = null) :
            base(Reflection(assemblyDirectory, searchPattern, searchDepth, featureFactoryDiscoveryFilteringPredicate))
        {
        }
    }
}
