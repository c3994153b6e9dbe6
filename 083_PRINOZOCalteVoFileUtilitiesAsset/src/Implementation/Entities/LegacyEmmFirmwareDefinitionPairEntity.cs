/*
 * Pairs a firmware name with its firmware definition name, both read as attributes of the same
 * element.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyEmmFirmwareDefinitionPairEntity
    {
        [XmlAttribute]
        public string Firmware { get; set; }

        [XmlAttribute]
        public string FirmwareDefinition { get; set; }
    }
}
