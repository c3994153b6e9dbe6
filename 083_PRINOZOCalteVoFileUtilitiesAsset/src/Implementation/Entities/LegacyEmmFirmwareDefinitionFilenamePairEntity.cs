/*
 * Pairs a firmware file name with a firmware definition name, both read as attributes.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyEmmFirmwareDefinitionFilenamePairEntity
    {
        [XmlAttribute]
        public string FirmwareFilename { get; set; }

        [XmlAttribute]
        public string FirmwareDefinition { get; set; }
    }
}
