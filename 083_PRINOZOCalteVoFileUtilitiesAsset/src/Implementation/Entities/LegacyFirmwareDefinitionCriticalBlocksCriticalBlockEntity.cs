/*
 * Names one critical memory block by its memory type ID and name, plus a Class attribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionCriticalBlocksCriticalBlockEntity
    {
        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }

        /// <summary>
        /// An unsigned 16-bit attribute, so IDs above 65535 or below 0 make deserialization fail.
        /// </summary>
        [XmlAttribute()]
        public ushort MemoryTypeID { get; set; }

        [XmlAttribute()]
        public string MemoryTypeName { get; set; }
    }
}
