/*
 * Works like the default resolver but prefixes the parameter name with its memory block as
 * "<block>:<name>", keeping the index. Equally named parameters in different blocks therefore get
 * distinct identifiers, while block keys get just their block name with no index.
 */
using System;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    public class FullyQualifiedParameterNameResolver : IParameterNameResolver
    {
        private static FullyQualifiedParameterNameResolver _common;
        public static IParameterNameResolver Common
        {
            get => Extensions.System.ThreadSafe.LazyInit( ref _common );
        }

        public ParameterIdentifier? SimpleParameterNameAndMemoryIndexForKey( ParameterKey key )
        {
            if ( key.IsMemoryBlock )
                return new ParameterIdentifier( key.MemoryBlock );
            else
            {
                string parameter = DefaultParameterNameResolver.GetParameterIdentifierName( key );

                int? index = DefaultParameterNameResolver.GetPresetIndex( key );

                // For block "B" and name "~2 Gain" this gives "B:Gain" with index 2, provided the
                // preset lookup on "B" returned null.
                return ParameterIdentifier.Create( FormattableString.Invariant( $"{key.MemoryBlock}:{parameter}" ), index );
            }
        }

    }
}
