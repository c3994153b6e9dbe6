/*
 * Exception for a parameter key, or a mirrored pair of keys, that no resolver could name. Message
 * picks the single-key or pair wording depending on whether a mirrored key is set. Serialization
 * stores both keys under fixed entry names.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    [Serializable]
    public class UnresolvedParameterException : Exception
    {
        public ParameterKey Parameter
        {
            get;
        }

        public ParameterKey MirroredParameter
        {
            get;
        }

        public UnresolvedParameterException( ParameterKey parameterKey )
        {
            Parameter = parameterKey;
        }

        /// <summary>
        /// The first key of the pair becomes Parameter and each later key overwrites
        /// MirroredParameter, so with more than two keys only the last is kept, and a pair yielding
        /// one key reads like the single-key case.
        /// </summary>
        public UnresolvedParameterException( MirroredParameterPair mirroredParameterPair )
        {
            foreach ( ParameterKey key in mirroredParameterPair )
            {
                if ( Parameter == null )
                {
                    Parameter = key;
                }
                else
                {
                    MirroredParameter = key;
                }
            }
        }

        public override string Message
        {
            get
            {
                // A null MirroredParameter selects the single-key wording, which covers both the
                // key constructor and a one-key pair.
                if ( MirroredParameter == null )
                {
                    return string.Format( CultureInfo.InvariantCulture, "Unable to resolve ParameterIdentifier for firmware parameter: {0}", Parameter );
                }
                else
                {
                    return string.Format( CultureInfo.InvariantCulture, "Unable to resolve ParameterIdentifier for mirrored firmware parameters: {0}, {1}", Parameter, MirroredParameter );
                }
            }
        }

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            // Keys are stored as their ToString text, and a missing key is stored as null.
            info.AddValue( "Parameter", Parameter?.ToString() );
            info.AddValue( "MirroredParameter", MirroredParameter?.ToString() );
        }

        protected UnresolvedParameterException ( SerializationInfo info, StreamingContext context ) : base( info, context )
        {
            // Reads the entries under the same "Parameter" and "MirroredParameter" names that
            // GetObjectData writes.
            Parameter = (ParameterKey)info.GetValue( "Parameter", typeof(ParameterKey) );
            MirroredParameter = (ParameterKey)info.GetValue( "MirroredParameter", typeof(ParameterKey) );
        }
    }
}
