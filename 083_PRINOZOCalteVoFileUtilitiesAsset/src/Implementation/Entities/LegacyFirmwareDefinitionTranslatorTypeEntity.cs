/*
 * Holds the translator type's element text as Value alongside an Assembly attribute, both kept as
 * plain strings.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionTranslatorTypeEntity
    {
        [XmlAttribute]
        public string Assembly { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
