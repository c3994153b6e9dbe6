/*
 * Wraps a discovery mechanism so that a fixed set of factories takes precedence over it.
 */
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Services.Framework.Discovery
{
    public static class DiscoveryMechanismExtensions
    {
        /// <summary>
        /// The given factories become a manual mechanism used as the preferred side, so in merged
        /// results they replace core factories for the component types they cover.
        /// </summary>
        public static CompositeDiscoveryMechanism<TFactory, TContext> AddPreferredFactories<TFactory, TContext>(this ComponentDiscoveryMechanism<TFactory, TContext> core, params TFactory[] preferredFactories)
            where TFactory : ComponentFactory<TContext>
        {
            var preferred = new ManualComponentDiscoveryMechanism<TFactory, TContext>(preferredFactories);
            return new CompositeDiscoveryMechanism<TFactory,TContext >(core, preferred);
        }
    }
}
