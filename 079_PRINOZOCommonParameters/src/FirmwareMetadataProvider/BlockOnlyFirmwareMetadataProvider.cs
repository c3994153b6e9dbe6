/*
 * Wraps another firmware metadata provider and strips every memory block of its mirrored-block
 * link, its bit-indexed parameters and its parameters, so callers see only the bank and block
 * layout. GetFirmwareMetadata first gets the full metadata from the wrapped provider, then
 * ClearMirrorAndParameterData changes that same object in place and returns it.
 */
using System.Linq;

using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class BlockOnlyFirmwareMetadataProvider : IFirmwareMetadataProvider
    {
        /// <summary>
        /// Provider that supplies the full metadata which this class then reduces.
        /// </summary>
        private readonly IFirmwareMetadataProvider _wrapped;

        public BlockOnlyFirmwareMetadataProvider( IFirmwareMetadataProvider wrappedProvider )
        {
            _wrapped = wrappedProvider;
        }

        #region IFirmwareMetadataProvider Implementation
        public FirmwareMetadata GetFirmwareMetadata( FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger )
        {
            return ClearMirrorAndParameterData( _wrapped.GetFirmwareMetadata( firmwareConfig, logger ), logger );
        }
        #endregion

        private static FirmwareMetadata ClearMirrorAndParameterData( FirmwareMetadata metadata, ICategorizedLogger logger )
        {
            logger.Debug( "Forcing block only access for firmware metadata." );

            // Blocks are modified in place, so the object given by the wrapped provider is
            // changed. DefaultFirmwareMetadataProvider passes its result through DeepClone before
            // returning it.
            foreach ( MemoryBlock block in metadata.MemoryBanks.SelectMany( bank => bank.MemoryBlocks ) )
            {
                block.MirroredBlock = null;

                block.BitIndexedParameters.Clear();

                block.Parameters.Clear();
            }

            return metadata;
        }
    }
}
