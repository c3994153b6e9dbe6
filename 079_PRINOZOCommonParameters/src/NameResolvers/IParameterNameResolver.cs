using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    /// <summary>
    /// Names a firmware parameter (bank, block, parameter) the way the program knows it: its simple
    /// name and, for a per-memory parameter, its preset index.
    /// </summary>
    public interface IParameterNameResolver
    {
        /// <summary>Null when this resolver cannot name the key.</summary>
        ParameterIdentifier? SimpleParameterNameAndMemoryIndexForKey(ParameterKey key);
    }
}
