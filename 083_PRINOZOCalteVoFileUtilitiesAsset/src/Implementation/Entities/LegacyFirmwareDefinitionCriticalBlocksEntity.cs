/*
 * Lists critical blocks as repeated CriticalBlock children with no wrapper, with the Class
 * attribute kept in ClassAttribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionCriticalBlocksEntity
    {
        [XmlElement("CriticalBlock")]
        public LegacyFirmwareDefinitionCriticalBlocksCriticalBlockEntity[] CriticalBlock { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
