using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    /// <summary>
    /// Settles a name clash by renaming every conflicting pair to "&lt;block&gt;:&lt;name&gt;",
    /// naming each pair by its non-volatile-preferred key.
    /// </summary>
    public class FullyQualifiedParameterNameConflictResolver : IParameterNameConflictResolver
    {
        private static FullyQualifiedParameterNameConflictResolver _common;
        public static IParameterNameConflictResolver Common
        {
            get => Extensions.System.ThreadSafe.LazyInit( ref _common );
        }

        public IEnumerable<KeyValuePair<ParameterIdentifier, MirroredParameterPair>> ResolveCollision( ParameterIdentifier conflictName, IList<MirroredParameterPair> conflictingParameters, ICategorizedLogger logger )
        {
            // Use a fully qualified name for the new identifier of these crufty parameters
            var fullyQualifiedParameterNameResolver = FullyQualifiedParameterNameResolver.Common;
            var resolvedConflict = new List<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>( conflictingParameters.Count );
            var alreadyKnownNames = new HashSet<ParameterIdentifier> ();

            foreach ( MirroredParameterPair mirroredParameterPair in conflictingParameters )
            {
                // Value is read without a null check, which relies on this resolver always
                // returning an identifier.
                ParameterIdentifier fullyQualifiedName = fullyQualifiedParameterNameResolver.SimpleParameterNameAndMemoryIndexForKey( mirroredParameterPair.PreferNonVolatile ).Value;
                alreadyKnownNames.Add( fullyQualifiedName );
                resolvedConflict.Add( new KeyValuePair<ParameterIdentifier, MirroredParameterPair>( fullyQualifiedName, mirroredParameterPair ) );
            }
            // Detect if there were actual duplicates in the firmware or, failing that, more than two parameters mapping to the same identifier.
            // This would indicate a fundamental flaw in the representation of the firmware because the pairing of parameters based on their addresses
            // is also done based on the firmware ids.
            if ( alreadyKnownNames.Count != conflictingParameters.Count )
            {
                logger.Warn( "Duplicate firmware parameters detected: {0}", string.Join( ", ", conflictingParameters ) );
                return Enumerable.Empty<KeyValuePair<ParameterIdentifier, MirroredParameterPair>>();
            }
            return resolvedConflict;
        }
    }
}
