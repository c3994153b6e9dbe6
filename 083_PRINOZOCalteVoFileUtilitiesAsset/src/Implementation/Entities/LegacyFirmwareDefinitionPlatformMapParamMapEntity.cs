/*
 * Maps one memory type to one parameter set type, each given by a numeric attribute and a name
 * attribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionPlatformMapParamMapEntity
    {
        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }

        [XmlAttribute()]
        public ushort MemoryTypeID { get; set; }

        [XmlAttribute()]
        public string MemoryTypeName { get; set; }

        /// <summary>
        /// Read as an int, whereas MemoryTypeID is a ushort, so the two allow different ranges.
        /// </summary>
        [XmlAttribute()]
        public int ParamSetType { get; set; }

        [XmlAttribute()]
        public string ParamSetTypeName { get; set; }
    }
}
