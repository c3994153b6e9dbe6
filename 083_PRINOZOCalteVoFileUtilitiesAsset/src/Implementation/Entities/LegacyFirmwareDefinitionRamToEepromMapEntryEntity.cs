/*
 * Pairs a RAM type with an EEPROM type, each given by a string ID and a number.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionRamToEepromMapEntryEntity
    {
        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }

        [XmlAttribute()]
        public string RamTypeID { get; set; }

        /// <summary>
        /// RamTypeNumber is a ushort while EEPROMTypeNumber below is an int, so out-of-range text
        /// fails for each at a different limit.
        /// </summary>
        [XmlAttribute()]
        public ushort RamTypeNumber { get; set; }

        [XmlAttribute()]
        public string EEPROMTypeID { get; set; }

        [XmlAttribute()]
        public int EEPROMTypeNumber { get; set; }
    }
}
