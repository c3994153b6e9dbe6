/*
 * Resolves a parameter name collision by asking each configured resolver in turn and returning the
 * first non-empty answer. If none gives one, the collision goes to the shared
 * ThrowingParameterNameConflictResolver.Common instance, so that fallback always produces the
 * final result.
 */
namespace PRINOZO.Common.Parameters.NameResolvers
{
    using System.Collections.Generic;
    using System.Linq;

    using ComponentFramework.Data;

    using Logging;

    using MemoryModel.Entity;

    public class CompositeParameterNameConflictResolver : IParameterNameConflictResolver
    {
        private readonly IEnumerable<IParameterNameConflictResolver> _resolvers;

        public CompositeParameterNameConflictResolver(params IParameterNameConflictResolver[] resolvers)
        {
            this._resolvers = resolvers;
        }

        public IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision(ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger)
        {
            // Resolvers are tried in the order passed to the constructor, so put the more specific
            // ones first. If none were passed, the loop does nothing and the fallback below
            // handles the collision.
            foreach (var resolver in this._resolvers)
            {
                var retVal = resolver.ResolveCollision(conflictName, conflictingParameters, logger);

                // A null result and an empty sequence both count as "not handled". The next
                // resolver then gets the same inputs.
                if (retVal != null && retVal.Any())
                {
                    return retVal;
                }
            }

            return ThrowingParameterNameConflictResolver.Common.ResolveCollision(conflictName, conflictingParameters, logger);
        }
    }
}
