/*
 * Lists RAM-to-EEPROM pairs as repeated Entry children with no wrapper.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionRamToEepromMapEntity
    {
        [XmlElement("Entry")]
        public LegacyFirmwareDefinitionRamToEepromMapEntryEntity[] Entry { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
