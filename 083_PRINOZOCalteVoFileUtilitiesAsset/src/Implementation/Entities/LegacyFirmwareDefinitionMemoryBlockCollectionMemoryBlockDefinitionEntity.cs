/*
 * Describes one memory block. Addresses, lengths and sizes use format/value pairs, while memory
 * type, group and parent type use name/value pairs, so none of these are turned into numbers
 * during deserialization.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionMemoryBlockCollectionMemoryBlockDefinitionEntity
    {
        /// <summary>
        /// Read from a child element as xs:boolean, so only true, false, 1 or 0 are accepted.
        /// </summary>
        public bool Allocated { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BaseInstrumentAddress { get; set; }

        public LegacyFirmwareDefinitionNameValuePairEntity MemoryType { get; set; }

        public LegacyFirmwareDefinitionNameValuePairEntity MemoryGroup { get; set; }

        public string Description { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity Length { get; set; }

        public LegacyFirmwareDefinitionNameValuePairEntity ParentMemoryType { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BitsPerWord { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity BufferLengthInWords { get; set; }

        /// <summary>
        /// Also an xs:boolean child element; when absent it stays false.
        /// </summary>
        public bool IsBigEndian { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity VirtualAddress { get; set; }

        public LegacyFirmwareDefinitionFormatValuePairEntity DeviceAddress { get; set; }

        /// <summary>
        /// Read from the lower-case name attribute, not from a Name element.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("Class")]
        public string ClassAttribute { get; set; }
    }
}
