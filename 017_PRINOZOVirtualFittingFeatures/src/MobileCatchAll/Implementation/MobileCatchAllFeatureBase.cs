using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.MobileCatchAll.Implementation
{
    /// <summary>
    /// Registers each parameter of a product line's catch-all list with the parameter registry through a parameter
    /// value provider, so that it is serialized with the other parameters of the hearing aid.
    /// </summary>
    public abstract class MobileCatchAllFeatureBase : IMobileCatchAllFeature
    {
        private readonly IParameterValueProviderFactory _parameterValueProviderFactory;
        private readonly List<ParameterIdentifier> _parameters = new List<ParameterIdentifier>();
        private readonly List<IParameterValueProvider<object>> _parameterValueProviders = new List<IParameterValueProvider<object>>();

        protected MobileCatchAllFeatureBase(IParameterValueProviderFactory parameterValueProviderFactory)
        {
            _parameterValueProviderFactory = parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
        }

        public IReadOnlyList<ParameterIdentifier> Parameters => _parameters;

        protected void Add(string name) => Add(new ParameterIdentifier(name));

        protected void Add(string name, int presetIndex) => Add(new ParameterIdentifier(name, presetIndex));

        protected void Add(ParameterIdentifier parameterIdentifier)
        {
            _parameterValueProviders.Add(_parameterValueProviderFactory.CreateParameterValueProvider<object>(parameterIdentifier));
            _parameters.Add(parameterIdentifier);
        }

        protected void AddAllParameters(IEnumerable<ParameterIdentifier> parameterIdentifiers)
        {
            foreach (var parameterIdentifier in parameterIdentifiers)
            {
                Add(parameterIdentifier);
            }
        }
    }
}
