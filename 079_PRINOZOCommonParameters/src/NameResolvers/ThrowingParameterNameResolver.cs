/*
 * Name resolver that fails every key with UnresolvedParameterException; placed last in a
 * CompositeParameterNameResolver it turns "no resolver matched" into an exception instead of null.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    public class ThrowingParameterNameResolver : IParameterNameResolver
    {
        private static ThrowingParameterNameResolver _common;
        public static IParameterNameResolver Common
        {
            get => Extensions.System.ThreadSafe.LazyInit( ref _common );
        }

        public ParameterIdentifier? SimpleParameterNameAndMemoryIndexForKey( ParameterKey key )
        {
            throw new UnresolvedParameterException( key );
        }

    }
}
