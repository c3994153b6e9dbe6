using System.Collections.Generic;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    /// <summary>
    /// The default environment of each preset index of a product.
    /// </summary>
    public interface IEnvironmentConfiguration
    {
        IReadOnlyDictionary<int, EnvironmentName> EnvironmentDefaults { get; }
    }
}
