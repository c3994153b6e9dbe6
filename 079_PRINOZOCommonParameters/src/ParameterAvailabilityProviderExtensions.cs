/*
 * Extends availability checks to a set of identifiers. The result is true only if the provider
 * contains every one of them, and an empty set gives true.
 */
namespace PRINOZO.Common.Parameters
{
    using System.Collections.Generic;
    using System.Linq;
    using ComponentFramework.Data;

    public static class ParameterAvailabilityProviderExtensions
    {
        public static bool Contains(this IParameterAvailabilityProvider provider,
            IEnumerable<ParameterIdentifier> parameters)
        {
            return parameters.All(provider.Contains);
        }
    }
}
