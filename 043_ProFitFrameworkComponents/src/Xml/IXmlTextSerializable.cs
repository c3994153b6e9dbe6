/*
 * Declares paired XML read and write methods; implementations are presented to designers through a
 * StringConverter.
 */
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ProFit.Framework.Components.Xml
{
    [TypeConverter(typeof(StringConverter))]
    public interface IXmlTextSerializable
    {
        void ReadXml(XmlReader reader);
        void WriteXml(XmlWriter writer);
    }
}
