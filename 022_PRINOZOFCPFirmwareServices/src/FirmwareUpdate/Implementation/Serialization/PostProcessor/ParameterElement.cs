/*
 * One element value of a multi-element parameter: a source value and the element index it belongs
 * to.
 */
using System.Xml.Serialization;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate.Implementation.Serialization.PostProcessor
{
    public class ParameterElement
    {
        [XmlAttribute]
        public string SourceValue { get; set; }

        [XmlAttribute]
        public int Index { get; set; }
    }
}
