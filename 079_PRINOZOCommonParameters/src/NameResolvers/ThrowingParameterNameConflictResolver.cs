/*
 * Conflict resolver that never resolves a collision. Every call raises
 * UnresolvedParameterConflictException carrying the clashing identifier and the parameters that
 * share it, and the logger is not used. Its shared instance is created lazily.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    public class ThrowingParameterNameConflictResolver : IParameterNameConflictResolver
    {
        private static ThrowingParameterNameConflictResolver _common;
        public static IParameterNameConflictResolver Common
        {
            get => Extensions.System.ThreadSafe.LazyInit( ref _common );
        }

        public IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision( ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger )
        {
            throw new UnresolvedParameterConflictException( conflictName, conflictingParameters );
        }
    }
}
