/*
 * Abstract base shared by the typed parameter classes, holding the description, template and
 * translator references, settings, properties, scale, and the Id and Address attributes. Each
 * derived class supplies only TranslatorType, which the serializer ignores. The base has no
 * XmlType attribute of its own, so the XML names come from the derived types that use it.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [ExcludeFromCodeCoverage]
    public abstract class FwdefXmlFirmwareParameterBase
    {
        public string Description { get; set; }

        public FwdefXmlObjectPropertyReferenceEntity TemplateRef { get; set; }

        public FwdefXmlParameterTranslatorRefEntity TranslatorRef { get; set; }

        public FwdefXmlParameterSettingCollectionEntity SettingCollection { get; set; }

        /// <summary>
        /// Read from a PropertyCollection wrapper whose children are Property elements; null
        /// entries are skipped when writing.
        /// </summary>
        [XmlArrayItem("Property", IsNullable = false)]
        public FwdefXmlPropertyCollectionPropertyEntity[] PropertyCollection { get; set; }

        /// <summary>
        /// A value type, so if the Scale element is missing the property keeps its default of 0.
        /// </summary>
        public double Scale { get; set; }

        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        /// <summary>
        /// Read as an unsigned 32-bit attribute, so negative or larger values make deserialization
        /// fail.
        /// </summary>
        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public uint Address { get; set; }

        /// <inheritdoc cref="FwdefXmlFirmwareParameterBase" />
        [XmlIgnore]
        public abstract string TranslatorType { get; }
    }
}
