using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.VirtualFitting.Features.Framework.Discovery
{
    /// <summary>
    /// Implementation of <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> for <see cref="FeatureFactory"/>.
    /// </summary>
    public class FeatureDiscoveryMechanism : ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext>
    {
        /// <summary>
        /// Every public member delegates to this inner mechanism, so this class only narrows the
        /// generic type to feature factories; it adds no discovery logic of its own.
        /// </summary>
        private readonly ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext> _mechanism;

        /// <summary>
        /// Creates a <see cref="FeatureDiscoveryMechanism"/> that can use either the specified discovery mechanism to
        /// discover available components.
        /// </summary>
        /// <param name="mechanism">A <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> that is used to
        /// query available components.</param>
        public FeatureDiscoveryMechanism(ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext> mechanism)
        {
            // The mechanism is stored as given, with no null check, so a null argument only fails
            // later when the first query method is called.
            _mechanism = mechanism;
        }

        /// <summary>
        /// Returns a <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> that knows about the given preloaded
        /// feature factories.  In this case, the <see cref="ComponentDiscoveryMechanism{TFactory,TContext}.AvailableComponents"/> method returns the same
        /// feature factories that were passed into this method.
        /// </summary>
        /// <param name="availableFeatureFactories">An enumerable of feature factories that are
        /// available for use.</param>
        /// <param name="serializationKnownTypes">An optional enumerable of types to be preloaded for serialization
        /// purposes.</param>
        /// <returns>A <see cref="FeatureDiscoveryMechanism"/> that is good to discover feature factories that were
        /// loaded manually.</returns>
        public static ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext> Manual(
            IEnumerable<FeatureFactory> availableFeatureFactories,
            IEnumerable<Type>? serializationKnownTypes = null)
        {
            // The known types are passed through unchanged, and a null value is left for the
            // manual mechanism to handle.
            return new ManualComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext>(availableFeatureFactories, serializationKnownTypes);
        }

        /// <summary>
        /// Returns a <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> that uses Reflection to discover available
        /// <see cref="FeatureFactory"/> objects in a variety of ways.
        /// </summary>
        /// <param name="assemblyDirectory">The directory to look for Feature DLLs. If this parameter is null, the
        /// current executing directory is checked.</param>
        /// <param name="searchPattern">The search pattern to use when loading
        /// Features. Defaults to "*VirtualFitting.Features*.dll".</param>
        /// <param name="searchDepth">The search depth.</param>
        /// <param name="featureFactoryDiscoveryFilteringPredicate">The Predicate which is used to further filter the
        /// types from the assemblies returned from discovery. This can be used to avoid testing and/or loading
        /// types that are known to be invalid. This Predicate receives a read-only parameter of Type and should return
        /// true if the type should be tested.</param>
        /// <returns>A <see cref="ComponentDiscoveryMechanism{TFactory,TContext}"/> that will properly discover assemblies.</returns>
        [SuppressMessage("ReSharper", "OptionalParameterHierarchyMismatch")]
        public static ComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext> Reflection(
            string? assemblyDirectory = null,
            string searchPattern = "*VirtualFitting.Features*.dll",
            SearchOption searchDepth = SearchOption.AllDirectories,
            Predicate<Type>? featureFactoryDiscoveryFilteringPredicate = null)
        {
            // The leading false is forwarded positionally, so keep it first if the constructor
            // parameters are reordered. Its meaning is defined by the reflection mechanism.
            return new ReflectionComponentDiscoveryMechanism<FeatureFactory, FeatureFactoryContext>(
                false,
                assemblyDirectory,
                searchPattern,
                searchDepth,
                featureFactoryDiscoveryFilteringPredicate);
        }

        /// <inheritdoc/>
        public override IEnumerable<FeatureFactory> AvailableComponents(Action<Type, Exception>? onLoadError = null)
        {
            // The error callback is forwarded as is, so load failures are reported the same way as
            // by the wrapped mechanism.
            return _mechanism.AvailableComponents(onLoadError);
        }

        /// <inheritdoc/>
        public override IEnumerable<Type> SerializationKnownTypes()
        {
            return _mechanism.SerializationKnownTypes();
        }

        /// <inheritdoc/>
        public override IEnumerable<FeatureFactory> SupportedComponentFactories(FeatureFactoryContext contextDefinition, Action<Type, Exception>? onLoadError = null)
        {
            // Support for a context is decided entirely by the wrapped mechanism; this class
            // applies no extra filtering.
            return _mechanism.SupportedComponentFactories(contextDefinition, onLoadError);
        }

        /// <inheritdoc/>
        public override IEnumerable<FeatureFactory> UnsupportedComponentFactories(FeatureFactoryContext contextDefinition, Action<Type, Exception>? onLoadError = null)
        {
            // This is the complement of SupportedComponentFactories, and it uses the same context
            // and callback.
            return _mechanism.UnsupportedComponentFactories(contextDefinition, onLoadError);
        }
    }
}
