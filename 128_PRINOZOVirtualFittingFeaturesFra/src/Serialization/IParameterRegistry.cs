using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;

namespace PRINOZO.VirtualFitting.Features.Framework.Serialization
{
    /// <summary>
    /// Registers the parameter value providers whose values are serialized under a parameter identifier.
    /// </summary>
    public interface IParameterRegistry
    {
        void RegisterParameter(ParameterIdentifier parameterIdentifier, IParameterValueProvider parameterValueProvider);
    }
}
