/*
 * Describes a template as a format specifier plus a list of elements, identified by a
 * namespace-qualified Id attribute.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    [XmlType(AnonymousType = true, Namespace = @"Zenrovio.DALNOREN.Roka")]
    public class FwdefXmlFirmwareConfigurationTemplateEntity
    {
        public FwdefXmlFirmwareConfigurationTemplateFormatSpecifierEntity FormatSpecifier { get; set; }

        /// <summary>
        /// Read from a wrapper ElementCollection element holding Element children; with IsNullable
        /// false, null entries are left out when writing rather than written as nil elements.
        /// </summary>
        [XmlArrayItem("Element", IsNullable = false)]
        public FwdefXmlFirmwareConfigurationTemplateElementEntity[] ElementCollection { get; set; }

        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public string Id { get; set; }
    }
}
