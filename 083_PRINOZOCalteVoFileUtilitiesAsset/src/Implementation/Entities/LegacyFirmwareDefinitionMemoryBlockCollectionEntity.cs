/*
 * Groups the memory block definitions under a byte Version, with each MemoryBlockDefinition
 * repeated directly beneath it.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionMemoryBlockCollectionEntity
    {
        public byte Version { get; set; }

        [XmlElement("MemoryBlockDefinition")]
        public LegacyFirmwareDefinitionMemoryBlockCollectionMemoryBlockDefinitionEntity[] MemoryBlockDefinition { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
