using System.Collections.Generic;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.DataAccess.SQLite
{
    /// <summary>
    /// The default environment of each preset index, as read from the product database.
    /// </summary>
    internal class EnvironmentConfiguration : IEnvironmentConfiguration
    {
        public IReadOnlyDictionary<int, EnvironmentName> EnvironmentDefaults { get; set; }
    }
}
