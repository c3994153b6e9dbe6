using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework.Discovery
{
    /// <summary>
    /// Implementation of <see cref="FeatureDiscoveryMechanism"/> that can discover feature assemblies that were loaded
    /// manually.  This mechanism requires the IEnumerable of available Features when instantiated.
    /// </summary>
    public class ManualFeatureDiscoveryMechanism : FeatureDiscoveryMechanism
    {
        /// <summary>
        /// Instantiates a new <see cref="ManualFeatureDiscoveryMechanism"/> that can create or query available components.
        /// </summary>
        /// <param name="availableFeatureFactories">The available feature factories.</param>
        /// <param name="knownTypes">An optional enumerable of preloaded types that are going to be known during configuration serialization.</param>
        public ManualFeatureDiscoveryMechanism(IEnumerable<FeatureFactory> availableFeatureFactories, IEnumerable<Type>? knownTypes = null) :
            base(Manual(availableFeatureFactories, knownTypes))
        {
        }
    }
}
