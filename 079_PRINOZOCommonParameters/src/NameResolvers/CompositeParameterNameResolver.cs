/*
 * Tries each resolver in the order given and returns the first non-null identifier, or null when
 * every resolver returns null or none were given. A resolver that throws, such as
 * ThrowingParameterNameResolver, ends the chain, so it only fits last.
 */
using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    public class CompositeParameterNameResolver : IParameterNameResolver
    {
        private readonly IEnumerable<IParameterNameResolver> _resolvers;

        public CompositeParameterNameResolver( params IParameterNameResolver[] resolvers )
        {
            _resolvers = resolvers;
        }

        public ParameterIdentifier? SimpleParameterNameAndMemoryIndexForKey( ParameterKey key )
        {
            foreach ( IParameterNameResolver resolver in _resolvers )
            {
                ParameterIdentifier? id = resolver.SimpleParameterNameAndMemoryIndexForKey( key );
                if ( id != null )
                    return id;
            }
            return null;
        }
    }
}
