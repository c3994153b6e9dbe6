using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders
{
    /// <summary>
    /// One list-valued parameter whose elements are held by parameter value providers of their own.
    /// </summary>
    public interface IParameterValueProviderCollection<T> : IParameterValueProvider<IReadOnlyList<T>>, IReadOnlyList<IParameterValueProvider<T>>
    {
    }
}
