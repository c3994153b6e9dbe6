/*
 * Holds a text value together with a lower-case format attribute describing how to read it.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class LegacyFirmwareDefinitionFormatValuePairEntity
    {
        [XmlAttribute("format")]
        public string Format { get; set; }

        /// <summary>
        /// Stays an unparsed string, so converting it according to Format is up to the code that
        /// uses the entity.
        /// </summary>
        [XmlText()]
        public string Value { get; set; }
    }
}
