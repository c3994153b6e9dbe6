/*
 * Holds the parameter sets under a byte Version, with repeated ParameterCollection children and a
 * Class attribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionParameterSetsEntity
    {
        public byte Version { get; set; }

        [XmlElement("ParameterCollection")]
        public LegacyFirmwareDefinitionParameterSetsParameterCollectionEntity[] ParameterCollection { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
