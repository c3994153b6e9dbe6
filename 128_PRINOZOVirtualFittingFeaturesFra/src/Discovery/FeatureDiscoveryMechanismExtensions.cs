using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework.Discovery
{
    /// <summary>
    /// Extensions for <see cref="FeatureDiscoveryMechanism"/>.
    /// </summary>
    public static class FeatureDiscoveryMechanismExtensions
    {
        /// <summary>
        /// Converts the current <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> into a <see cref="FeatureDiscoveryMechanism"/>.
        /// </summary>
        /// <param name="mechanism">The current Mechanism.  Must be of type <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> with the types FeatureFactory
        /// and FeatureFactoryContext.</param>
        /// <returns>An instance of <see cref="FeatureDiscoveryMechanism"/>.</returns>
        public static FeatureDiscoveryMechanism ToFeatureDiscoveryMechanism(this ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext> mechanism)
        {
            // A new wrapper is created on every call, even when the argument is already a
            // FeatureDiscoveryMechanism, so calling this repeatedly nests wrappers.
            return new FeatureDiscoveryMechanism(mechanism);
        }
    }
}
