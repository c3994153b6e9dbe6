/*
 * Builds the firmware metadata for an EEPROM as a single memory bank holding a single block, sized
 * by the provider's byte count, for whatever configuration version is asked for.
 */
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    public partial class EepromBlockFirmwareMetadataProvider
    {
        /// <summary>
        /// The whole EEPROM as one parameter-less block of the given name, so that it is read and
        /// written as raw bytes.
        /// </summary>
        public FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig)
        {
            return new FirmwareMetadata
            {
                FirmwareConfigurationVersion = firmwareConfig,
                MemoryBanks = new List<MemoryBank>
                {
                    new MemoryBank
                    {
                        // The bank name comes from MemoryIdentifier.Eeprom, while the block takes
                        // the provider's own block name, so the two names can differ.
                        Name = MemoryIdentifier.Eeprom.Name,
                        SizeInBytes = _eepromSizeInBytes,
                        WordSize = 1,
                        MemoryBlocks = new List<MemoryBlock>
                        {
                            new MemoryBlock { Name = _eepromBlockName.Name, SizeInWords = _eepromSizeInBytes, BitsPerWord = 8 },
                        },
                    },
                },
            };
        }
    }
}
