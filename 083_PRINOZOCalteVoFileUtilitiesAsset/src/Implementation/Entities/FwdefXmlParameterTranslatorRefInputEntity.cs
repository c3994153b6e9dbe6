/*
 * Holds one translator input value together with a qualified Id attribute.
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
    public class FwdefXmlParameterTranslatorRefInputEntity
    {
        /// <summary>
        /// The element name decides the boxed type: Boolean gives a bool, Double gives a double and
        /// Integer gives an int. Callers must check the runtime type before casting it.
        /// </summary>
        [XmlElement("Boolean", typeof(bool))]
        [XmlElement("Double", typeof(double))]
        [XmlElement("Integer", typeof(int))]
        public object Item { get; set; }

        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public string Id { get; set; }
    }
}
