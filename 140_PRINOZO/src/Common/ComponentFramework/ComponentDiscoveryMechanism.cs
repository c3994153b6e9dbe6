using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A mechanism for establishing what factories are available for a particular component type and their supported context.
    /// </summary>
    /// <typeparam name="TFactory">The type of factory implementation used.</typeparam>
    /// <typeparam name="TContext">The context type that configuration will apply within.</typeparam>
    /// <remarks>There are currently two discovery mechanisms: <see cref="ManualComponentDiscoveryMechanism{TFactory,TContext}"/>,
    /// which is populated through code;
    /// and <see cref="FileSystemComponentDiscoveryMechanism{TFactory, TContext}"/> which scans configured paths for
    /// compatible assemblies and determines support based upon the component factory's type encoding.</remarks>
    public abstract class ComponentDiscoveryMechanism<TFactory, TContext>
        where TFactory : ComponentFactory<TContext>
    {
        /// <summary>Gets the factories that are supported within a particular context.</summary>
        /// <param name="contextDefinition">The context that support should be determined within.</param>
        /// <param name="onLoadError">The function to pass any exceptions encountered while discovering components.</param>
        /// <returns>An enumeration of factories for supported types.</returns>
        public virtual IEnumerable<TFactory> SupportedComponentFactories(
            TContext contextDefinition,  Action<Type, Exception> onLoadError = null)
        {
            // Filters lazily, so AvailableComponents and IsComponentSupportedFor run again each
            // time the result is enumerated.
            return AvailableComponents(onLoadError).Where(componentFactory => componentFactory.IsComponentSupportedFor(contextDefinition));
        }

        /// <summary>Gets the factories that are unsupported within a particular context.</summary>
        /// <param name="contextDefinition">The context that support should be determined within.</param>
        /// <param name="onLoadError">The function to pass any exceptions encountered while discovering components.</param>
        /// <returns>An enumeration of factories for unsupported types.</returns>
        public virtual IEnumerable<TFactory> UnsupportedComponentFactories(
            TContext contextDefinition,  Action<Type, Exception> onLoadError = null)
        {
            return AvailableComponents(onLoadError).Where(componentFactory => !componentFactory.IsComponentSupportedFor(contextDefinition));
        }

        /// <summary>Gets the factories that are available irrespective of context</summary>
        /// <param name="onLoadError">The function to pass any exceptions encountered while discovering components.</param>
        /// <returns>An enumeration of factories.</returns>
        public abstract IEnumerable<TFactory> AvailableComponents(Action<Type, Exception> onLoadError = null);

        /// <summary>
        /// Gets the types that should be used for serialization referencing components managed by the mechanism.
        /// </summary>
        /// <returns>An enumeration of known types.</returns>
        public abstract IEnumerable<Type> SerializationKnownTypes();

        private static ComponentDiscoveryMechanism<TFactory, TContext> _default;

        /// <summary>
        /// The discovery by reflection over the application's assemblies, shared per factory type.
        /// </summary>
        public static ComponentDiscoveryMechanism<TFactory, TContext> Default =>
            System.Threading.LazyInitializer.EnsureInitialized(ref _default, () => new ReflectionComponentDiscoveryMechanism<TFactory, TContext>());

        /// <summary>
        /// Selects the supported factory whose ComponentType is compatible with T. If there are
        /// several, ambiguousCandidateResolver returns an index into that list; an out-of-range
        /// index yields no candidate, and onUnknownComponent is then used.
        /// </summary>
        public T CreateComponent<T>(
            TContext context, Func<T> onUnknownComponent, Func<List<Type>, int> ambiguousCandidateResolver)
        {
            // The query is lazy, so each Count() or First() call below enumerates the supported
            // factories again.
            var candidates = SupportedComponentFactories(context)
                .Where(factory => typeof(T).IsCompatibleComponentType(factory.ComponentType));
            TFactory chosenCandidate = default(TFactory);

            if (candidates.Count() == 1)
            {
                chosenCandidate = candidates.First();
            }
            else if (candidates.Count() > 1)
            {
                chosenCandidate =
                    candidates.ElementAtOrDefault(
                        ambiguousCandidateResolver(candidates.Select(component => component.ComponentType).ToList()));
            }

            // A null chosenCandidate covers both zero matches and an invalid index from the
            // resolver.
            if (chosenCandidate == null)
            {
                return onUnknownComponent();
            }
            // The cast throws if the factory's object is not a T.
            return (T)chosenCandidate.CreateComponent(context);
        }

        public T CreateComponent<T>(TContext context, Func<T> onUnknownComponent)
        {
            return CreateComponent(context, onUnknownComponent, DefaultAmbiguousComponentBehavior<T>);
        }

        public T CreateComponent<T>(TContext context)
        {
            // With the defaults, no match throws UnknownComponentException and more than one match
            // throws AmbiguousComponentException.
            return CreateComponent(context, DefaultUnknownComponentBehavior<T>, DefaultAmbiguousComponentBehavior<T>);
        }

        protected static void DefaultOnLoadErrorBehavior(Type t, Exception ex)
        {
            // Ignore
        }

        private static T DefaultUnknownComponentBehavior<T>()
        {
            throw new UnknownComponentException<T>();
        }

        private static int DefaultAmbiguousComponentBehavior<T>(List<Type> candidates)
        {
            // Always throws, so the resolver never actually returns an index.
            throw new AmbiguousComponentException<T>(candidates);
        }

        public string GetSupportedFactoriesDescription<T>(
            IEnumerable<ComponentFactory<T>> supportedFactories, IEnumerable<ComponentFactory<T>> unsupportedFactories)
        {
            return BuildSupportedFactoriesDescription(supportedFactories, unsupportedFactories);
        }
        
        private static string BuildSupportedFactoriesDescription<T>(IEnumerable<ComponentFactory<T>> supportedFactories, IEnumerable<ComponentFactory<T>> unsupportedFactories)
        {
            // Only the simple name of T is used, so generic arguments and namespaces do not
            // appear. Each factory is written through its ToString.
            string factoryName = "ComponentFactory<" + typeof(T).Name + ">";

            var sb = new StringBuilder();
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0} discovery complete.", factoryName);
            sb.AppendLine();
            sb.AppendLine("Supported factories:");
            foreach (var f in supportedFactories)
            {
                sb.AppendLine("\t" + f);
            }
            sb.AppendLine("Unsupported factories:");
            foreach (var f in unsupportedFactories)
            {
                sb.AppendLine("\t" + f);
            }
            return sb.ToString();
        }

    }
}
