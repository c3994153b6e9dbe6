/*
 * Base for every typed value element, holding a qualified Id attribute and the element text as an
 * unparsed string.
 */
namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Xml.Schema;
    using System.Xml.Serialization;

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FwdefXmlParameterDefaultSettingEntity
    {
        [XmlAttribute(Form = XmlSchemaForm.Qualified)]
        public string Id { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
