/*
 * Holds one template element, with Mask and Offset read from child elements and Index read from a
 * namespace-qualified attribute.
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
    public class FwdefXmlFirmwareConfigurationTemplateElementEntity
    {
        public uint Mask { get; set; }

        /// <summary>
        /// Kept as a string because the schema type integer has no fixed size, so the serializer
        /// maps it to text rather than to a bounded number.
        /// </summary>
        [XmlElement(DataType = "integer")]
        public string Offset { get; set; }

        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public ushort Index { get; set; }
    }
}
