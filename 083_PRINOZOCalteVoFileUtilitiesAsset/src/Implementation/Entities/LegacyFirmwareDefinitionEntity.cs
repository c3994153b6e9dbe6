/*
 * Root of a definition document: an unqualified FirmwareDefinition element with its version,
 * memory blocks, parameter sets, critical blocks, RAM-to-EEPROM map, platform map and translator
 * type. Each section is a single child element, and a missing section leaves its property null.
 * The Class attribute on the root and on most sections is kept as plain text in ClassAttribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlRoot("FirmwareDefinition", Namespace = "", IsNullable = false)]
    public class LegacyFirmwareDefinitionEntity
    {
        /// <summary>
        /// A byte, so the Version element must hold a value from 0 to 255.
        /// </summary>
        public byte Version { get; set; }

        public LegacyFirmwareDefinitionMemoryBlockCollectionEntity MemoryBlockCollection { get; set; }

        public LegacyFirmwareDefinitionParameterSetsEntity ParameterSets { get; set; }

        public LegacyFirmwareDefinitionCriticalBlocksEntity CriticalBlocks { get; set; }

        public LegacyFirmwareDefinitionRamToEepromMapEntity RamToEepromMap { get; set; }

        public LegacFirmwareDefinitionPlatformMapEntity PlatformMap { get; set; }

        public LegacyFirmwareDefinitionTranslatorTypeEntity TranslatorType { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
