using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    /// <summary>
    /// Gives distinct names to firmware parameters that resolve to the same name.
    /// </summary>
    public interface IParameterNameConflictResolver
    {
        /// <summary>An empty result means this resolver could not resolve the collision.</summary>
        IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger);
    }
}
