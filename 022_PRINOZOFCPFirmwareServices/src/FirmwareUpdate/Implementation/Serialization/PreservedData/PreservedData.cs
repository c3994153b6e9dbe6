/*
 * Result of loading preserved data: the excluded memory blocks and the parameters to preserve,
 * plus the default file names for the main and Sassi data files.
 */
using System.Collections;
using PRINOZO.Common.ComponentFramework.Data;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PreservedData
{
    public class PreservedData : IPreservedData
    {
        public const string DefaultMainFileName = "PreservedMainData.xml";
        public const string DefaultSassiFileName = "PreservedSassiData.xml";

        public IEnumerable<ExcludedMemoryBlockEntity> ExcludedMemoryBlocks { get; set; }
        public IEnumerable<ParameterIdentifier> PreservedParameters { get; set; }
    }
}
