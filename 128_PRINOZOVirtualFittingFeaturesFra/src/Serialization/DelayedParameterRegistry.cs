/*
 * Collects parameter registrations in a dictionary keyed by identifier instead of applying them,
 * so a caller can read them back later through ParametersPendingRegistration. Registering an
 * identifier a second time replaces its earlier provider. RegisteredParameters stays an empty
 * list, and no parameter is ever reported as read-only.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    public class DelayedParameterRegistry : IParameterRegistry, IReadOnlyParameterRegistry
    {
        private readonly Dictionary<ParameterIdentifier, IParameterValueProvider> _parametersToRegister;
        /// <summary>
        /// Builds a new dictionary on each read, so a caller enumerating the result is not affected
        /// by registrations made afterwards.
        /// </summary>
        public IReadOnlyDictionary<ParameterIdentifier, IParameterValueProvider> ParametersPendingRegistration => new Dictionary<ParameterIdentifier, IParameterValueProvider>(_parametersToRegister);
        public IReadOnlyCollection<ParameterIdentifier> RegisteredParameters { get; } = new List<ParameterIdentifier>();

        public DelayedParameterRegistry()
        {
            RegisteredParameters = new List<ParameterIdentifier>();
            _parametersToRegister = new Dictionary<ParameterIdentifier, IParameterValueProvider>();
        }

        public bool GetIsParameterRegisteredAsReadOnly(ParameterIdentifier parameterIdentifier)
        {
            return false;
        }

        public void RegisterParameter(ParameterIdentifier parameterIdentifier, IParameterValueProvider parameterValueProvider)
        {
            // The indexer assignment overwrites an existing entry rather than throwing on a
            // duplicate identifier.
            _parametersToRegister[parameterIdentifier] = parameterValueProvider.ThrowIfNull(nameof(parameterValueProvider));
        }
    }
}
