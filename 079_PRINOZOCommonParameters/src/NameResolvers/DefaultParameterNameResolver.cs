/*
 * Builds a ParameterIdentifier from a parameter key. For block keys the name is the memory block
 * name. Otherwise it is the parameter name without any "~<index> " prefix, and the index comes
 * from a preset lookup of the block name, or else from that prefix. The static helpers are shared
 * with FullyQualifiedParameterNameResolver.
 */
using System;
using System.Globalization;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.NameResolvers
{
    public class DefaultParameterNameResolver : IParameterNameResolver
    {
        private static DefaultParameterNameResolver _common;
        public static IParameterNameResolver Common
        {
            // Shared instance, created lazily on first access.
            get => Extensions.System.ThreadSafe.LazyInit( ref _common );
        }

        public ParameterIdentifier? SimpleParameterNameAndMemoryIndexForKey( ParameterKey key )
        {
            string parameter = GetParameterIdentifierName(key);

            int? index = GetPresetIndex( key );

            return ParameterIdentifier.Create( parameter, index );
        }

        /// <summary>
        /// A preset found from the block name takes precedence; the "~" prefix is parsed only when
        /// that lookup gives null, and block keys skip the lookup.
        /// </summary>
        public static int? GetPresetIndex ( ParameterKey key )
        {
            // Block 0 ...Block 255 may be for different presets or for different MirroredBlocks.
            // Hence, their names may not be unique. We need to make it truly unique.
            int? result = CheckSpecialBlockName( key );
            if ( result != null )
                return result;

            // Bit-indexed parameters can only have '~<block>' syntax for parameter name so we don't need to query the memory index
            return CheckSpecialMemoryIndexParameterName( key.Name );
        }

        public static int? CheckSpecialMemoryIndexParameterName( string parameterName )
        {
            if ( parameterName.StartsWith( "~", StringComparison.Ordinal ) ) // Don't use InvariantCulture as it ignores '~'.
            {
                // The index to parse sits between the leading "~" and the first space.
                int spaceIndex = parameterName.IndexOf( ' ' );

                // Rejects a name whose first space is its last character, such as "~3 ".
                if ( spaceIndex == parameterName.Length - 1 )
                    throw new InvalidOperationException( "Parameter Name starting with ~ is expected to be followed by 0-based memory index and a space." );

                // parse out memory index
                if ( !int.TryParse( parameterName.Substring( 1, spaceIndex ), NumberStyles.Any, CultureInfo.InvariantCulture, out int memoryIndex ) )
                {
                    throw new InvalidOperationException( "Parameter Name starting with ~ is expected to be followed by 0-based memory index and a space." );
                }

                // NumberStyles.Any accepts a leading sign, so "~-1 Gain" parses and is rejected
                // here.
                if ( memoryIndex < 0 )
                    throw new InvalidOperationException( "Preset index should not be less than 0." );

                return memoryIndex;
            }
            return null;
        }

        public static int? CheckSpecialBlockName( ParameterKey key )
        {
            return key.IsMemoryBlock ? null : MemoryBlockPresetProvider.Common.GetPresetFromMemoryBlock( key.MemoryBlock );
        }

        public static string GetParameterIdentifierName( ParameterKey key )
        {
            return key.IsMemoryBlock ? key.MemoryBlock : GetParameterIdentifierName( key.Name );
        }

        public static string GetParameterIdentifierName( string parameterName )
        {
            // "~12 Gain" yields "Gain"; a "~" name with no space yields IndexOf of -1 plus 1, so
            // the whole name is returned.
            return parameterName[ 0 ] != '~' ? parameterName : parameterName.Substring( parameterName.IndexOf( ' ' ) + 1 );
        }
    }
}
