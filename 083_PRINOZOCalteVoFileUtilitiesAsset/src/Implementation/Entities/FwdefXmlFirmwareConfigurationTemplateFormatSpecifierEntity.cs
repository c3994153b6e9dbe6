/*
 * Holds the sign, integer and fractional bit counts of a template's number format, each read as a
 * byte from its own child element, so the XML must give values from 0 to 255.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationTemplateFormatSpecifierEntity
    {
        public byte SignBits { get; set; }

        public byte IntegerBits { get; set; }

        public byte FractionalBits { get; set; }
    }
}
