/*
 * Merges two discovery mechanisms, placing the preferred mechanism's results ahead of the core
 * mechanism's. Supported factories, available factories and serialization known types are each
 * gathered from both sources and de-duplicated, factories by the component type they produce and
 * known types by the type itself, keeping the first occurrence. Thus a preferred factory shadows a
 * core factory for the same component type. Unsupported factories are not overridden and come from
 * the base class filter over the merged AvailableComponents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Services.Framework.Discovery
{
    public class CompositeDiscoveryMechanism<TFactory, TContext> : ComponentDiscoveryMechanism<TFactory, TContext>
        where TFactory : ComponentFactory<TContext>
    {
        private readonly ComponentDiscoveryMechanism<TFactory, TContext> _preferredDiscoveryMechanism;
        private readonly ComponentDiscoveryMechanism<TFactory, TContext> _coreDiscoveryMechanism;

        public CompositeDiscoveryMechanism(ComponentDiscoveryMechanism<TFactory, TContext> coreDiscoveryMechanism,
                                                          ComponentDiscoveryMechanism<TFactory, TContext> preferredDiscoveryMechanism)
        {
            _coreDiscoveryMechanism = coreDiscoveryMechanism.ThrowIfNull(nameof(coreDiscoveryMechanism));
            _preferredDiscoveryMechanism = preferredDiscoveryMechanism.ThrowIfNull(nameof(preferredDiscoveryMechanism));
        }

        /// <summary>
        /// Each side is filtered by context before merging, so a preferred factory unsupported in
        /// this context does not hide a supported core factory for the same component type.
        /// </summary>
        public override IEnumerable<TFactory> SupportedComponentFactories(TContext contextDefinition, Action<Type, Exception> onLoadError = null)
        {
            var preferredComponents = _preferredDiscoveryMechanism.SupportedComponentFactories(contextDefinition, onLoadError);
            var otherComponents = _coreDiscoveryMechanism.SupportedComponentFactories(contextDefinition, onLoadError);
            return CombineOrderedDistinct(preferredComponents, otherComponents, t => t.ComponentType);
        }

        public override IEnumerable<TFactory> AvailableComponents(Action<Type, Exception> onLoadError = null)
        {
            var preferredComponents = _preferredDiscoveryMechanism.AvailableComponents(onLoadError);
            var otherComponents = _coreDiscoveryMechanism.AvailableComponents(onLoadError);
            return CombineOrderedDistinct(preferredComponents, otherComponents, t => t.ComponentType);
        }

        public override IEnumerable<Type> SerializationKnownTypes()
        {
            var preferredTypes = _preferredDiscoveryMechanism.SerializationKnownTypes();
            var otherTypes = _coreDiscoveryMechanism.SerializationKnownTypes();
            return CombineOrderedDistinct(preferredTypes, otherTypes, t => t);
        }

        /// <summary>
        /// Example: preferred yields factories for types A and B, core yields another factory for A
        /// and one for C; the result is A, B, C in that order, and the core factory for A is
        /// dropped. Repeats within one source are also dropped after their first occurrence.
        /// </summary>
        private IEnumerable<T> CombineOrderedDistinct<T, TDistinct>(IEnumerable<T> orderFirstElements, IEnumerable<T> orderNextElements, Func<T, TDistinct> distinctionSelector)
        {
            var distinctElements = new HashSet<TDistinct>();
            var results = new List<T>();
            foreach (var element in orderFirstElements.Concat(orderNextElements))
            {
                var distinction = distinctionSelector(element);
                // HashSet.Add returns false for a key already seen, which is what skips later
                // duplicates.
                if (distinctElements.Add(distinction))
                {
                    results.Add(element);
                }
            }

            // Returned as a filled list, so both sources are enumerated once, at call time, not
            // when the caller iterates.
            return results;
        }
    }
}
