/*
 * Exception for a name collision that no conflict resolver settled, carrying the generated
 * identifier and the parameters that share it. The message lists each parameter on its own line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    [Serializable]
    public class UnresolvedParameterConflictException : Exception
    {
        /// <summary>
        /// The identifier that several parameters produced.
        /// </summary>
        public readonly ParameterIdentifier ConflictName;
        public IEnumerable<MirroredParameterPair> ConflictingParameters
        {
            get;
        }
        
        public UnresolvedParameterConflictException( ParameterIdentifier conflictName, IEnumerable<MirroredParameterPair> conflictingParameters )
        {
            ConflictName = conflictName;
            ConflictingParameters = conflictingParameters;
        }

        public override string Message
        {
            // Built on every read from the two properties, so any message passed to the base class
            // plays no part.
            get => string.Format( CultureInfo.InvariantCulture, "Unable to resolve conflict while generating parameter name '{0}' for the following parameters:{1}{2}", ConflictName, System.Environment.NewLine, string.Join( Environment.NewLine, ConflictingParameters ) );
        }

        /// <summary>
        /// Restores the two values from the entries named "ConflictName" and
        /// "ConflictingParameters"; these names must match whatever stored them.
        /// </summary>
        protected UnresolvedParameterConflictException ( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            ConflictName = (ParameterIdentifier)info.GetValue( "ConflictName", typeof(ParameterIdentifier) );
            ConflictingParameters = (IEnumerable<MirroredParameterPair>)info.GetValue( "ConflictingParameters", typeof(IEnumerable<MirroredParameterPair>) );
        }
    }
}
