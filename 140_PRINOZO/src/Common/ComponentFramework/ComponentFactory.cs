using System;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.ComponentFramework
{
    /// <summary>
    /// A factory that can determine the context within which it can create its component and actually create the component.
    /// </summary>
    /// <typeparam name="TContext">The context type that configuration will apply within.</typeparam>
    /// <remarks>This is effectively an implementation of the two-phase construction anti-pattern.
    /// If this is used, all service implementations must be able to get by with default
    /// constructors on them and then have all dependent data injected via public properties.
    /// </remarks>
    public abstract class ComponentFactory<TContext>
    {
        /// <summary>Determines if the factory will be able to create a provider within the provided context.</summary>
        /// <param name="context">The context that configuration will apply within.</param>
        /// <returns>If the factory believes it can create a provider in that context.</returns>
        public abstract bool IsComponentSupportedFor(TContext context);

        /// <summary>Gets the component type this factory creates.</summary>
        public abstract Type ComponentType { get; }

        /// <summary>Creates a new component.</summary>
        /// <param name="context">The context that configuration will apply within.</param>
        /// <returns>A new component.</returns>
        public abstract object CreateComponent(TContext context);
    }
}
